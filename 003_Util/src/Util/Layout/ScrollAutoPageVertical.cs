/*
 * Vertical counterpart, working on y, the top padding and the content height; Offset comes from
 * the base class.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Util.Layout
{
    [RequireComponent( typeof( VerticalLayoutGroup ) )]
    public class ScrollAutoPageVertical : ScrollAutoPageBase
    {
        protected override void Awake()
        {
            base.Awake();
            FirstPadding = Layout.padding.top;
            LastPadding  = Layout.padding.bottom;
        }

        protected override void Update()
        {
            // Same step arithmetic as the horizontal version: y at 250 with a step of 120 gives
            // 240 plus FirstPadding.
            int padTop = (int)( (int)( Rect.anchoredPosition.y / ElementAndSpaceSize ) * ElementAndSpaceSize + FirstPadding );
            SizeDelta.y      = ContentsCount * ElementAndSpaceSize + FirstPadding + LastPadding;
            Rect.sizeDelta = SizeDelta;
            Layout.padding.top       = FirstPadding < padTop ? padTop : FirstPadding;

            // Skips relayout on frames where the top padding is unchanged.
            if ( OldPos != Layout.padding.top )
            {
                Layout.SetLayoutVertical();
            }

            OldPos = Layout.padding.top;
        }
    }
}
