namespace Util.UI.Texts.TextController
{
    /// <summary>
    /// One page of text and the sprite colours shown with it.
    /// </summary>
    public interface ITextRowData
    {
    }
}
