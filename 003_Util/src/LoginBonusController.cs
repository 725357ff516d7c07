/*
 * Decides once per network-time day whether to show the login bonus panel. It advances a saved
 * bonus index that wraps around Datas and dims the entries before it. OnComplete then grants the
 * bonus at that index, saves, and re-enables the button, so Show must have set the index first.
 */
using Util.Integer;
using Util.Singleton;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ログインボーナスのUIコントローラー
/// </summary>
public class LoginBonusController : MonoBehaviour
{
    public LoginBonusElement[] Datas;     // LoginBonusDataの配列
    [SerializeField] private RectTransform Cursol = null;
    [SerializeField] private Button _Button = null;

    private void Awake()
    {
        //coroutineが使えないのでawake時にSetActive(false);してる
        gameObject.SetActive(false);
    }

    public bool Show()
    {
        // Nothing is shown until the network time sync has completed.
        if (AppData.Instance.IsCompleteNtp)
        {
            // The first launch only records today and sets the index to byte.MaxValue. On the next
            // day, +1 gives 256, which fails the length check for any Datas of 256 entries or
            // fewer and wraps to 0, so the first bonus comes on the second day.
            if (SaveData.Instance.LastLoginDay == System.DateTime.MinValue)
            {
                SaveData.Instance.LastLoginDay = AppData.Instance.NetworkTime.Date;

                SaveData.Instance.LoginBonusIndex = byte.MaxValue;
                SaveData.Instance.Save();
                return false;
            }
            else if (SaveData.Instance.LastLoginDay.Date < AppData.Instance.NetworkTime.Date)
            {
                GetComponent<Animator>().enabled = true;
                //パネル表示
                gameObject.SetActive(true);

                //ボーナスインデックス更新
                if (SaveData.Instance.LoginBonusIndex + 1 < Datas.Length)
                {
                    // E.g. with 7 entries, index 6 wraps to 0.
                    SaveData.Instance.LoginBonusIndex++;
                }
                else
                {
                    SaveData.Instance.LoginBonusIndex = 0;
                }

                //受取済みのボーナスを半透明にする
                for (int i = 0; i < Datas.Length; i++)
                {
                    foreach (Graphic graph in Datas[i].GetComponentsInChildren<Graphic>())
                    {
                        var color = graph.color;
                        // Entries before the current index are drawn at half alpha.
                        if (i < SaveData.Instance.LoginBonusIndex)
                        {
                            color.a = 0.5f;
                        }
                        else
                        {
                            color.a = 1.0f;
                        }
                        graph.color = color;
                    }
                }

                //カーソルセット
                Cursol.position = Datas[SaveData.Instance.LoginBonusIndex].transform.position;

                //最終ログイン時間更新
                SaveData.Instance.LastLoginDay = AppData.Instance.NetworkTime.Date;

                SaveData.Instance.Save();
                return true;
            }
            else
            {
                // The same day, or a network date earlier than the saved one, shows nothing.
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public void OnComplete()
    {
        var data = Datas[SaveData.Instance.LoginBonusIndex].Data;
        string message = "ログインボーナス\n";

        switch (data.Type)
        {
            case LoginBonusData.LoginBonusType.Ticket:
                message += $"食券を{data.Count}枚獲得しました";
                SaveData.Instance.Ticket = SaveData.Instance.Ticket.AddSafety(data.Count);
                break;
            case LoginBonusData.LoginBonusType.SP:
                message += $"パーティー全員のSPが{data.Count}回復しました";
                foreach (var ally in SaveData.Instance.PartyMember)
                {
                    // Empty party slots and members already at full SP are skipped.
                    if (ally == null) { continue; }
                    if (ally.SP >= ally.MaxSP) { continue; }
                    ally.SP = ally.SP.AddSafety((byte)data.Count, 1, ally.MaxSP);
                }
                break;
        }
        SaveData.Instance.Save();
        MapController.Instance.DisplayMessage(message);
        _Button.interactable = true;
    }
}
