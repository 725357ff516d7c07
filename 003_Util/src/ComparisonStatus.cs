/*
 * Shows an integer stat in a UI Text as the value passed through CustomText.RichBlankFill(…, 3)
 * followed by Unit. The three-argument overload compares the value with a previous one and, when
 * they differ, adds an arrow and the difference, wrapped by ConstValue.StatusUp or StatusDown.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.UI.Texts;

public class ComparisonStatus : MonoBehaviour
{
    [SerializeField] protected Text Param = null;
    [SerializeField] private string Unit = null;

    public virtual void SetData(int param, int maxParam)
    {
        Param.text = string.Format("{0}{1}", CustomText.RichBlankFill(param, 3), Unit);
    }

    public virtual void SetData(int param, int maxParam, int beforeParam)
    {
        // Equal values fall back to the plain display, so no arrow or zero difference is shown.
        if (param == beforeParam)
        {
            SetData(param, maxParam);
        }
        else if (beforeParam < param)
        {
            // Example: param 12 and beforeParam 10 give the value, Unit and " ▲ 2", passed through
            // StatusUp.
            Param.text = ConstValue.StatusUp(string.Format("{0}{1} ▲ {2}", CustomText.RichBlankFill(param, 3), Unit,
                param - beforeParam));
        }
        else
        {
            Param.text = ConstValue.StatusDown(string.Format("{0}{1} ▼ {2}", CustomText.RichBlankFill(param, 3), Unit,
                beforeParam - param));
        }
    }
}
