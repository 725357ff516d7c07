/*
 * Shows the current and total wave count and the boss marker, then removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Singleton;

/// <summary>
/// 回数表示
/// </summary>
public class WaveCount : MonoBehaviour
{
    [SerializeField]
    Text Count;
    [SerializeField]
    GameObject IsBoss;


    public void Show(bool isBoss)
    {
        Count.text = string.Format("{0} / {1}",
                                            SaveData.Instance.NowWaveCount,
                                            BattleValueController.Instance.SumWaveCount);
        IsBoss.SetActive(isBoss);

        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () =>
        {
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);

            // Destroys only this component, after one end of frame and the layout rebuild mark, so
            // Show takes effect once per instance.
            Destroy(this);
        }));
    }
}
