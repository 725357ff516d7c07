/*
 * Holds one serializable row of window text along with optional SpriteColor data. Both
 * constructors turn CRLF pairs into single LF characters, so InsertSpaceText, which keeps only
 * '\n' as a break, finds one character per line break. The single-color constructor wraps its
 * color in a one-element array.
 */
using System;
using UnityEngine;
using Util.UI.Image;

namespace Util.UI.Texts.TextController
{
    [Serializable]
    public struct TextRowData : ITextRowData
    {
        public string TextData;
        [SerializeField]
        private SpriteColor[] spriteColors;
        
        public string Text
        {
            get { return TextData; }
        }
        public SpriteColor[] SpriteColors
        {
            get { return spriteColors; }
            set { spriteColors = value; }
        }

        public TextRowData(string textData, SpriteColor spriteColor)
            : this(textData, new[] { spriteColor })
        {
        }

        public TextRowData(string textData, SpriteColor[] spriteColors = null)
        {
            // textData must not be null, because Replace is called on it; spriteColors may stay
            // null.
            this.TextData = textData.Replace("\r\n", "\n");
            this.spriteColors = spriteColors;
        }
    }
}
