/*
 * One icon in an ally list or party slot, holding an ally and its index in the owned list, with
 * Acquisition -1 meaning an empty icon. Initialize fills the face, battle power and name, and
 * DataReset blanks them again. Taps and long presses are routed by StatusController's current
 * state to a status view, member swapping, or selection for DustIndex, and Sort animates the icon
 * into a new parent.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Singleton;
using Util.UI;
using Util.UI.Texts;

public class StatusIcon : MonoBehaviour
{
    #region Field

    /// <summary>本データ</summary>
    public AllyData Data { get; set; }

    /// <summary>所持パーティメンバーのインデックス</summary>
    public int Acquisition { get; set; } = -1;



    #endregion

    #region Member

    /// <summary>選択時に表示する枠</summary>
    public Image SelectFrame;

    /// <summary>顔</summary>
    [SerializeField]
    private Image Face;

    [SerializeField]
    private Image[] BrankOffs;

    [SerializeField]
    private Text BattlePower;

    [SerializeField]
    private Text AllyName;
    #endregion

    public int PartyIndex;

    public void Initialize(AllyData data, int acquisition)
    {
        Data = data;
        // Full opacity undoes the transparent face that DataReset leaves on an empty icon.
        Face.color = Color.white;
        Face.sprite = Data.Face;
        foreach (var item in BrankOffs)
        {
            item.enabled = true;
        }
        BattlePower.transform.parent.gameObject.SetActive(true);
        BattlePower.text = $"{data.BattlePower}";

        Acquisition = acquisition;

        // The name starts hidden; the DisplayName setter decides when it appears.
        AllyName.transform.parent.gameObject.SetActive(false);
        AllyName.text = Data.Name;
    }

    public void DataReset()
    {
        Data = null;
        // Alpha 0 hides the face while the Image stays enabled.
        Face.color = new Color(1, 1, 1, 0);
        Face.sprite = null;
        foreach (var item in BrankOffs)
        {
            item.enabled = false;
        }

        BattlePower.transform.parent.gameObject.SetActive(false);

        Acquisition = -1;

        // Clearing the frame keeps a reused icon from looking selected.
        SelectFrame.enabled = false;

        AllyName.transform.parent.gameObject.SetActive(false);
    }

    public void Sort(Transform target)
    {
        // Inactive icons and icons already under the target are left where they are.
        if (gameObject.activeSelf && transform.parent != target)
        {
            // A running tween is stopped first, and the move is then handed to
            // CoroutineUtil.WaitForFrame with a count of 1 instead of starting at once.
            if (0 < iTween.Count(gameObject))
            {
                iTween.Stop(gameObject);
                StartCoroutine(CoroutineUtil.WaitForFrame(1, () =>
                {
                    Move(target);
                }));
            }
            else
            {
                Move(target);
            }
        }
    }

    private void Move(Transform target)
    {
        // SetParent keeps the world position, so the tween to local zero slides the icon from its
        // old spot to the new parent's origin over half a second.
        transform.SetParent(target);
        iTween.MoveTo(gameObject, iTween.Hash("position", Vector3.zero, "time", 0.5f, "isLocal", true));
    }

    /// <summary>ボタンが押下された</summary>
    public void OnClick()
    {
        //ステータス管理クラスの判別値によって挙動を変化
        switch (StatusController.Instance._NowState)
        {
            case StatusController.NowState.ShowStatus:
                // An empty icon only clears the shared press flag instead of opening a status
                // view.
                if (Data == null)
                {
                    SelectableController.IsPress = false;
                }
                else
                {
                    DisplayStatus.Instance.ShowStatus(Acquisition, this);
                }
                break;
            case StatusController.NowState.ChangeParty:
            case StatusController.NowState.ChangeFormation:
                SelectableController.IsPress = false;
                StatusController.Instance.SelectChangeMember(this);
                break;
            case StatusController.NowState.DustShoot:
                // Only owned allies can be selected; each tap toggles the frame and adds or
                // removes Acquisition in DustIndex, keeping the two in step.
                if (0 <= Acquisition)
                {
                    if (SelectFrame.enabled)
                    {
                        SelectFrame.enabled = false;
                        StatusController.Instance.DustIndex.Remove(Acquisition);
                    }
                    else
                    {
                        SelectFrame.enabled = true;
                        StatusController.Instance.DustIndex.Add(Acquisition);
                    }
                }
                SelectableController.IsPress = false;
                break;
        }
    }

    /// <summary>戦闘力の計算をやり直す</summary>
    public void ChangeBattlePower()
    {
        BattlePower.text = $"{Data.BattlePower}";
    }

    /// <summary>表示</summary>
    public bool DisplayName
    {
        set
        {
            // The name shows only when the icon holds an ally, the value is true and PartyIndex is
            // negative.
            AllyName.transform.parent.gameObject.SetActive(Data != null && value && PartyIndex < 0);
        }
    }

    /// <summary>長押し</summary>
    public void OnLongPress()
    {
        var state = StatusController.Instance._NowState;
        switch (state)
        {
            case StatusController.NowState.ShowStatus:
            case StatusController.NowState.ChangeParty:
            case StatusController.NowState.ChangeFormation:
                // Long presses in other states, or on empty icons, do nothing.
                if (Data != null)
                {
                    DisplayStatus.Instance.SimpleShowStatus(Acquisition, this);
                }
                return;
            default:
                return;
        }
    }
}
