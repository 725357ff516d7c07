/*
 * Scroll list controller for GathaElement cells whose element setup only waits one frame.
 */
using System.Collections;
using Util.Layout.Element;
using static ConstValue;

public class GathaElementController : ScrollElementsControllerBase<GathaElement, GathaElementData>
{
    protected override IEnumerator SetElementDatas()
    {
        yield return null;
    }
}
