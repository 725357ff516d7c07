/*
 * On Start, runs a keyed task that loads the tips table if it is still empty, fills the scroll
 * list with its values and fades out the loading window. Element setup itself only waits one
 * frame.
 */
using System.Collections;
using System.Linq;
using System.Threading;
using UnityEngine;
using Util.Layout.Element;
using Util.Singleton;
using Util.Tasks;
using static ConstValue;

public class TipsController : ScrollElementsControllerBase<TipsElement, TipsData>
{
    private void Start()
    {
        CancellationTokenSource cancel = new CancellationTokenSource();
        TaskController.Instance.TaskRun((int)ConstValue.TaskKey.Tips, cancel, async () =>
        {
            await AppData.Instance.LoadTipsDatas(cancel);
            InitSetDatas(AppData.Instance.TipsDatas.Values.ToList());
            NowLoadingWindow.Instance.FadeOut();
        });
    }
    protected override IEnumerator SetElementDatas()
    {
        yield return null;
    }
}
