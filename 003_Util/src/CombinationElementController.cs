/*
 * A page element controller for CombinationElement views of CombinationData.
 */
using Util.Layout.Element;

public class CombinationElementController : PageElementsControllerBase<CombinationElement,CombinationData>
{
    
}
