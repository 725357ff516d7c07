/*
 * Base for scroll content that keeps a layout group's leading padding in whole element steps while
 * the content size covers ContentsCount elements. Awake caches the layout, its spacing and the
 * RectTransform size; subclasses do the per-frame work in Update.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Util.Layout
{
    public abstract class ScrollAutoPageBase : MonoBehaviour
    {
        public  int          ElementSize = 110;
        protected   int          OldPos      = 0;

        protected  int                            FirstPadding;
        protected int                            LastPadding;
        public  float       SpaceSize {get; private set; }
        protected HorizontalOrVerticalLayoutGroup Layout;
        protected Vector2 SizeDelta;
        public float ElementAndSpaceSize => ElementSize + SpaceSize;
        public int ContentsCount { get; set; }
        protected RectTransform Rect { get; private set; }

        /// <summary>
        /// Index of the first element scrolled past, truncated toward zero.
        /// </summary>
        public virtual int Offset => (int) ( Rect.anchoredPosition.y / ElementAndSpaceSize );

        protected virtual void Awake()
        {
            Layout = GetComponent<HorizontalOrVerticalLayoutGroup>();
            SpaceSize      = Layout.spacing;
            Rect = (RectTransform)transform;
            SizeDelta = Rect.sizeDelta;
        }

        protected abstract void Update();
    }
}
