/*
 * Status row that shows the previous value, coloured and with a signed difference when it changed.
 * It also sizes a margin bar to the stat's maximum and a fill gauge to the current value.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.UI.Texts;
using static ConstValue;

public class StatusGuage : GrowthStatus
{
    [SerializeField] private RectTransform GrowthMargin;
    [SerializeField] private Image ParamGuage;

    /// <summary>差分表示テキスト</summary>
    [SerializeField] private Text Difference;

    /// <summary>
    /// -1 means the width has not been read yet. The first read caches the margin's starting width,
    /// so resizing the margin in SetData never changes the base.
    /// </summary>
    private float _MaxSize = -1;
    private float MaxSize
    {
        get
        {
            if (_MaxSize < 0)
            {
                _MaxSize = GrowthMargin.sizeDelta.x;
            }

            return _MaxSize;
        }
    }

    /// <summary>
    /// ステータス欄に必要なデータを設定する
    /// </summary>
    /// <param name="param">現在の値</param>
    /// <param name="beforeParam">前回の値</param>
    public override void SetData(int param, int maxParam, int beforeParam)
    {
        if (param == beforeParam)
        {
            Param.text = CustomText.RichBlankFill(beforeParam, 3);
            Difference.enabled = false;
        }
        else if (beforeParam < param)
        {
            // Param keeps showing the old value and the change appears only in Difference. For
            // example, 40 to 45 shows 40 and + 5.
            Param.text = StatusUp(string.Format("{0}", CustomText.RichBlankFill(beforeParam, 3)));
            Difference.enabled = true;
            Difference.text = StatusUp(string.Format("+ {0}", param - beforeParam));
        }
        else
        {
            Param.text = StatusDown(string.Format("{0}", CustomText.RichBlankFill(beforeParam, 3)));
            Difference.enabled = true;
            Difference.text = StatusDown(string.Format("- {0}", beforeParam - param));
        }
        // Example: with a cached width of 200, maxParam 50 and UnitData.MaxParam 100, the margin
        // becomes 100 wide. A current value of 30 then fills 0.6 of the gauge.
        GrowthMargin.sizeDelta = new Vector2(MaxSize * maxParam / UnitData.MaxParam, GrowthMargin.sizeDelta.y);
        ParamGuage.fillAmount = param / (float)maxParam;
    }
}
