namespace Util.Scenes
{
    /// <summary>
    /// シーン。値はビルド番号
    /// </summary>
    public enum Scene
    {
        /// <summary>
        /// Keep each value equal to that scene's position in the build list when scenes move.
        /// </summary>
        _Logo = 0,
        _DelayInit = 1,
        _Title = 2,
        _Opening = 3,
        _Map = 4,
        _Battle = 5,
        _Status = 6,
        _Option = 7,
        _NowLoading = 8,
        _Story = 9,
        _Archive = 10,
        _Ending = 11,
    }
}
