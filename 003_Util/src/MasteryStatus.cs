/*
 * Shows one mastery level padded to two characters and its growth rank icon, chosen by
 * DisplayStatus.GetRankSprite.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Singleton;

public class MasteryStatus : MonoBehaviour
{
    [SerializeField]
    private Text Param;
    [SerializeField]
    private Image Rank;

    public void SetData(int param)
    {
        Param.text = string.Format("{0,2}", param);
    }

    public void ShowGrowth(int growth)
    {
        Rank.sprite = DisplayStatus.Instance.GetRankSprite(growth);
    }
}
