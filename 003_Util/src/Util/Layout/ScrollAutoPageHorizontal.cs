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

        protected override void Update()
        {
            int   padLeft = (int)( (int)Rect.anchoredPosition.x / ElementAndSpaceSize * ElementAndSpaceSize  + FirstPadding );
            SizeDelta.x     = ContentsCount * ElementAndSpaceSize + FirstPadding + LastPadding;
            Rect.sizeDelta = SizeDelta;
            Layout.padding.left      = FirstPadding < padLeft ? padLeft : FirstPadding;
            if ( OldPos != Layout.padding.left )
            {
                Layout.SetLayoutVertical();
            }

            OldPos = Layout.padding.left;
        }
    }
}
