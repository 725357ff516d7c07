namespace Util.Sounds
{
    /// <summary>
    /// BGM。名前はBGMリストのクリップ名。ボスはboss1から番号順
    /// </summary>
    public enum BGM
    {
        op,
        ed,
        Map1,
        battle_normal,
        /// <summary>
        /// Keep boss tracks last and numbered in order from boss1.
        /// </summary>
        boss1,
    }
}
