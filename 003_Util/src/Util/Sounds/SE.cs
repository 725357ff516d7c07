namespace Util.Sounds
{
    /// <summary>
    /// 効果音。名前はSEリストのクリップ名
    /// </summary>
    public enum SE
    {
        /// <summary>
        /// No member has 0, so default(SE) names no sound.
        /// </summary>
        _3_Hit = 3,
        _4_Win = 4,
        _5_Conceive = 5,
        _6_Extinction = 6,
    }
}
