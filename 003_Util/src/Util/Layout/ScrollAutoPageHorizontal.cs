/*
 * Horizontal version: each frame it sizes the content width to ContentsCount elements and moves
 * the left padding in whole element steps.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Util.Layout
{
    [RequireComponent( typeof( HorizontalLayoutGroup ) )]
    public class ScrollAutoPageHorizontal : ScrollAutoPageBase
    {
        protected override void Awake()
        {
            base.Awake();
            FirstPadding = Layout.padding.left;
            LastPadding  = Layout.padding.right;
        }

        public override int Offset => (int) ( Rect.anchoredPosition.x / ElementAndSpaceSize );

        protected override void Update()
        {
            // The position is truncated to whole steps. Example: ElementSize 110, spacing 10 and
            // FirstPadding 5 with x at 250 give 2 steps, so 245; a negative x falls back to
            // FirstPadding.
            int   padLeft = (int)( (int)( Rect.anchoredPosition.x / ElementAndSpaceSize ) * ElementAndSpaceSize  + FirstPadding );
            SizeDelta.x     = ContentsCount * ElementAndSpaceSize + FirstPadding + LastPadding;
            Rect.sizeDelta = SizeDelta;
            Layout.padding.left      = FirstPadding < padLeft ? padLeft : FirstPadding;
            // Relayouts only when the padding has changed.
            if ( OldPos != Layout.padding.left )
            {
                Layout.SetLayoutHorizontal();
            }

            OldPos = Layout.padding.left;
        }
    }
}
