/*
 * Scrollable window listing an archive's stages. Initialize sets the title and passes the stages
 * to the base InitSetDatas, then waits two end-of-frame steps before CompleteLoad. CompleteLoad
 * fits the scroll height to the active elements, capped at the first recorded height, shows the
 * window at full scale and queues layout rebuilds a frame later. Close scrolls back to the top and
 * hides the window with a zero x-scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Layout.Element;
using Util.UI;

public class SelectArchiveWindow : ScrollElementsControllerBase<ArchiveIndex, ArchiveIndexData>
{
    [SerializeField] private Text AreaName = null;
    [Tooltip("自動生成時にサイズを更新したいLayoutGroup")][SerializeField] private RectTransform[] LayoutGroups = null;
    [SerializeField] private ScrollRect ScrollRect = null;
    private RectTransform Scroll;
    private int AreaId;
    private float DefaultSize = -1;

    public void Initialize(ArchiveData data)
    {
        // DefaultSize starts at -1 as a sentinel, so only the first call records the scroll view's
        // height as the cap.
        if (DefaultSize < 0)
        {
            Scroll = (RectTransform)ScrollRect.transform;
            DefaultSize = Scroll.sizeDelta.y;
        }
        AreaName.text = data.Title;
        InitSetDatas(data.Stages);
        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(2, () => CompleteLoad()));
    }

    protected override IEnumerator SetElementDatas()
    {
        yield return null;
    }

    private void CompleteLoad()
    {
        var length = 10f;
        int i;
        // Counts leading active children and stops at the first inactive one.
        for (i = 0; i < DeployTo.childCount; i++)
        {
            if (DeployTo.GetChild(i).gameObject.activeSelf)
            {
                length += PageManager.ElementSize;
            }
            else
            {
                break;
            }
        }
        // Example: 3 active elements give 10 + 3 × ElementSize + 2 × SpaceSize.
        length += (i - 1) * PageManager.SpaceSize;
        // Uses the smaller of the computed length and the recorded default height, so short lists
        // shrink the view and long ones scroll.
        Scroll.sizeDelta = new Vector2(Scroll.sizeDelta.x, (length < DefaultSize) ? length : DefaultSize);
        SelectableController.IsPress = false;
        transform.localScale = Vector3.one;
        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () =>
        {
            foreach (var transform in LayoutGroups)
            {
                LayoutRebuilder.MarkLayoutForRebuild(transform);
            }
        }));
    }

    public void Close()
    {
        ScrollRect.verticalNormalizedPosition = 1; // 1 is the top
        transform.localScale = new Vector3(0, 1, 1);
    }
}
