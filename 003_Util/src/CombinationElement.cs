/*
 * Shows one combination entry in a list and explains it on demand. SetData finds which saved party
 * slots hold the entry's target allies, storing their slot numbers and ally ids, and sets the
 * background tint. DisplayDescription uses those stored slots to write the text and light up
 * matching party icons, saving each icon's previous frame state. HideDescription restores those
 * saved states, so each call to it should follow a DisplayDescription.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Layout.Element;
using Util.Singleton;

public class CombinationElement : ElementBase<CombinationData>
{
    /// <summary>
    /// 連係の名前
    /// </summary>
    [SerializeField] private Text Name;
    /// <summary>
    /// 連係のデータ
    /// </summary>
    private CombinationData Data;
    /// <summary>
    /// 連係を発動するメンバーのパーティ内インデックス
    /// </summary>
    private readonly List<byte> Indexs = new List<byte>();
    /// <summary>
    /// 対象人物を示すインデックス
    /// </summary>
    private readonly List<short> Targets = new List<short>();
    /// <summary>
    /// 説明表示前のフレームの表示状態を記録する
    /// </summary>
    private readonly bool[] BeforeFrameStatus = new bool[ConstValue.PartyMax];
    /// <summary>
    /// 背景のイメージ
    /// </summary>
    private Image _Image;

    /// <summary>
    /// 連係のデータをセット
    /// </summary>
    /// <param name="data">連係のデータ</param>
    public override void SetData(CombinationData data)
    {
        Name.text = data.Name;
        Data = data;

        // Both lists are rebuilt from scratch, so a reused element keeps no members from its
        // previous entry.
        Indexs.Clear();
        Targets.Clear();

        var party = SaveData.Instance.PartyMember;
        for (byte i = 0; i < party.Length; i++)
        {
            if (party[i] == null || !data.TargetMembers.Contains(party[i].AllyId)) continue;
            // When InvocationMemberCount is zero or less, an ally id already added is skipped. For
            // example, if slots 0 and 2 both hold ally 5, the result is Indexs [0] and Targets
            // [5]; otherwise both slots are kept.
            if (data.InvocationMemberCount <= 0 && Targets.Contains(party[i].AllyId)) continue;
            Indexs.Add(i);
            Targets.Add(party[i].AllyId);
        }

        if(_Image == null)
        {
            _Image = GetComponent<Image>();
        }

        // The color is set in both branches, so a reused element never keeps the yellow tint from
        // an earlier entry.
        if(data.Conditions.Contains(CombinationData.ConditionType.IsAllMember))
        {
            _Image.color = new Color32(255, 255, 0, 255);
        }
        else
        {
            _Image.color = Color.white;
        }
    }

    /// <summary>
    /// 説明表示
    /// </summary>
    /// <param name="target">表示場所</param>
    public void DisplayDescription(Text target)
    {
        var party = SaveData.Instance.PartyMember;
        // Probability is a fraction floored to a percent, so 0.355 becomes 35%. Names are looked
        // up in the current party by the slot numbers stored in SetData.
        target.text = $"発動ターン:{Data.TurnText}　発動率:{Mathf.FloorToInt(Data.Probability * 100)}%\n効果:{Data.DataText}\n発動キャラ:{string.Join(",", Indexs.Select(e => party[e].Name))}";

        for (byte i = 0; i < StatusController.Instance.PartyIconParents.Length; i++)
        {
            // The old frame state is recorded before it is overwritten so that HideDescription can
            // put it back.
            BeforeFrameStatus[i] = StatusController.Instance.PartyIconParents[i]._StatusIcon.SelectFrame.enabled;
            StatusController.Instance.PartyIconParents[i]._StatusIcon.SelectFrame.enabled = StatusController.Instance.PartyIconParents[i]._StatusIcon.Data != null && Targets.Contains(StatusController.Instance.PartyIconParents[i]._StatusIcon.Data.AllyId);
        }

        // The parent layout is marked for rebuild one frame end later, after the new text is set.
        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () => LayoutRebuilder.MarkLayoutForRebuild((RectTransform)target.transform.parent)));
    }

    /// <summary>
    /// 説明非表示
    /// </summary>
    public void HideDescription()
    {
        for (byte i = 0; i < StatusController.Instance.PartyIconParents.Length; i++)
        {
            StatusController.Instance.PartyIconParents[i]._StatusIcon.SelectFrame.enabled = BeforeFrameStatus[i];
        }
    }
}
