/*
 * Serializable pair of a sprite and a tint color, built from a sprite, from an explicit pair, or
 * copied from a UI Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Util.UI.Image
{
    [System.Serializable]
    public struct SpriteColor
    {
        public SpriteColor(Sprite sprite)
        {
            Sprite = sprite;
            // A null sprite gets fully transparent white, so it draws nothing; any other sprite
            // gets opaque white.
            Color = (sprite == null ? new Color(1f, 1f, 1f, 0f) : Color.white);
        }

        public SpriteColor(Sprite sprite,Color color)
        {
            Sprite = sprite;
            Color = color;
        }

        public SpriteColor(UnityEngine.UI.Image image)
        {
            Sprite = image.sprite;
            Color = image.color;
        }

        public Sprite Sprite;
        public Color Color;
    }
}
