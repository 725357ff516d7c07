using Util.UI.Image;

namespace Util.UI.Texts.TextController
{
    /// <summary>
    /// One page of text and the sprite colours shown with it.
    /// </summary>
    public interface ITextRowData
    {
        string Text { get; }
        SpriteColor[] SpriteColors { get; set; }
    }
}
