/*
 * Drives the stamina meter shown over scenes: stamina regenerates one point per StaminaHealSeconds
 * up to MaxStamina, purchases can push it up to OverMaxStamina, and costs are charged against it.
 * The value and the time of the last regenerated point live in SaveData, and each Update
 * recomputes regeneration and the countdown once AppData reports network time ready. ResetGuage,
 * called after each manual change, refreshes the gauge and replaces the pending full-stamina
 * notification.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Guage;
using Util.Scenes;
using Util.Singleton;
using Util.UI.Texts;
using static Util.Scenes.Scene;

public class StaminaController : SingletonMonoBehaviour<StaminaController>
{
    #region Field
    /// <summary>最大</summary>
    public const byte MaxStamina = 100;

    /// <summary>最大値超え</summary>
    public const byte OverMaxStamina = 200;

    /// <summary>回復する時間(s)</summary>
    public const byte StaminaHealSeconds = 120;
    #endregion




    #region Member

    /// <summary>鮮度値の文章</summary>
    [SerializeField]
    private Text StaminaText;

    /// <summary>TimerTextの文章</summary>
    [SerializeField]
    private Text Timer;

    /// <summary>課金鮮度ボタン</summary>
    [SerializeField]
    private Button HealButton;

    /// <summary>体力ゲージ</summary>
    [SerializeField]
    private LineGuage Guage;

    #endregion

    protected override void Initialize()
    {
        // _Logo matches none of IsShow's cases, so the next call scales the meter to zero.
        base.Initialize();

        //IsShowで非表示にならないので
        //手動で非表示
        IsShow(Scene._Logo);

        // The gauge range is OverMaxStamina, so purchased stamina above MaxStamina still fits on
        // it.
        Guage.Init(
            SaveData.Instance.Stamina,
            OverMaxStamina
            );
    }




    private void OnEnable()
    {
        // Refreshes the text and regeneration as soon as the object is enabled.
        Update();
    }





    /// <summary>更新</summary>
    private void Update()
    {
        // Without synchronized network time no elapsed time is computed, so regeneration pauses
        // and the countdown is blanked.
        if (AppData.Instance.IsCompleteNtp)
        {
            //鮮度回復判定
            HealStamina();
        }
        else
        {
            //鮮度値回復タイマー
            Timer.text = "";
        }

        //鮮度値の文章
        StaminaText.text = $"{CustomText.RichBlankFill(SaveData.Instance.Stamina, 3)} / {MaxStamina}";
    }

    /// <summary>体力回復</summary>
    private void HealStamina()
    {
        // Regeneration runs only below MaxStamina; whole 120-second periods since the last heal
        // count, so 300 seconds gives 2 points.
        if (SaveData.Instance.Stamina < MaxStamina)
        {
            //回復した鮮度値
            int healed = (int)((AppData.Instance.NetworkTime - SaveData.Instance.LastStaminaHealTime).TotalSeconds / StaminaHealSeconds);
            if (0 < healed)
            {
                //鮮度値を追加
                byte healedByte = (byte)UnityEngine.Mathf.Min(MaxStamina - SaveData.Instance.Stamina, healed);
                // The amount added is capped at the room left below MaxStamina, so at 98 with 5
                // periods owed only 2 are added. The heal time then moves forward by the periods
                // credited rather than to now, so after 300 seconds and 2 points, 60 seconds stay
                // counted toward the next point.
                SaveData.Instance.Stamina += healedByte;

                //最後に回復した時間を記録する
                SaveData.Instance.LastStaminaHealTime = SaveData.Instance.LastStaminaHealTime.AddSeconds(healedByte * StaminaHealSeconds);

                //ステージにいない時保存
                if (!SaveData.Instance.IsBattling)
                {
                    // Skipped while IsBattling, so the change stays in memory until something else
                    // saves.
                    SaveData.Instance.Save();
                }
                
                Guage.SetValue(SaveData.Instance.Stamina);
            }



            // The countdown is 119 minus the seconds since the last heal, so 60 carried seconds
            // show 59.
            if (SaveData.Instance.Stamina < MaxStamina)
            {
                //鮮度値回復タイマー
                TimerText = (StaminaHealSeconds - 1) - (byte)(AppData.Instance.NetworkTime - SaveData.Instance.LastStaminaHealTime).TotalSeconds;
            }
            else
            {
                Timer.text = "";
                // Full stamina needs no reminder, so every pending local notification is
                // cancelled.
                UniLocalNotification.CancelAll();
            }
        }
        else
        {
            //鮮度値回復タイマー
            Timer.text = "";
        }
    }

    /// <summary>鮮度値回復</summary>
    public byte HealStamina(byte heal)
    {
        // Caps at the room left below OverMaxStamina: at 150 a heal of 100 adds only 50, and the
        // return value tells the caller how much was applied. The heal clock is not touched.
        var result = (byte)UnityEngine.Mathf.Min(OverMaxStamina - SaveData.Instance.Stamina, heal);
        SaveData.Instance.Stamina += result;
        SaveData.Instance.Save();

        ResetGuage();

        return result;
    }

    /// <summary>体力消費</summary>
    public bool PaymentStamina(byte cost)
    {
        // A cost larger than current stamina changes nothing and reports failure.
        if (cost > SaveData.Instance.Stamina)
        {
            //支払い失敗
            return false;
        }
        else
        {
            //鮮度値を払う前の数値を保持
            var staminaBefore = SaveData.Instance.Stamina;

            //鮮度値を払う
            SaveData.Instance.Stamina -= cost;

            // Only a drop from MaxStamina or above to below it restarts the heal clock at now: 120
            // paying 30 starts a fresh period, while 90 paying 10 keeps the time already
            // accumulated.
            if (MaxStamina <= staminaBefore && SaveData.Instance.Stamina < MaxStamina)
            {
                //鮮度値コストを払った時に、鮮度値が最大値に満たない場合は
                //回復時間をリセットする
                SaveData.Instance.LastStaminaHealTime = AppData.Instance.NetworkTime;
            }

            SaveData.Instance.Save();
            ResetGuage();

            //支払い成功
            return true;
        }

    }

    /// <summary>鮮度の表示</summary>
    public void IsShow(Scene next)
    {
        // Hiding scales the first child to zero and leaves this object active, so Update keeps
        // regenerating; in battle the meter shows but the heal button is disabled.
        switch (next)
        {
            case Scene._Map:
            case Scene._Option:
                //表示
                transform.GetChild(0).transform.localScale = UnityEngine.Vector3.one;
                HealButton.interactable = true;
                break;

            case Scene._Battle:
                //バトル中も表示する仕様に変更
                transform.GetChild(0).transform.localScale = UnityEngine.Vector3.one;
                HealButton.interactable = false;
                break;

            default:
                //非表示
                transform.GetChild(0).transform.localScale = UnityEngine.Vector3.zero;
                break;
        }
    }

    /// <summary>鮮度回復ウィンドウ表示</summary>
    public void FullHeal(string message)
    {
        var window = WindowManager.Instance.CreateWindow(WindowManager.Window.StaminaHeal).GetComponent<StaminaHealWindow>();
        window.gameObject.SetActive(true);

        //メッセージ
        window.Message = message;

        //文章を入力
        window.Texts[0].text = $"動画広告を視聴すると鮮度が{MaxStamina}まで回復します";
        window.Texts[1].text = $"課金(120円)をすると最大値を超えて\n鮮度が{OverMaxStamina}まで回復します\n※おまけでパーティ全員(最大6人)の\nSPも1回復します";
    }

    /// <summary>通知を登録</summary>
    public void SetNotification()
    {
        if (SaveData.Instance.IsNotification)
        {
            // Seconds until full: missing points times 120, minus the seconds already accumulated,
            // plus 1, so 90 stamina with 30 seconds accumulated gives 1200 - 30 + 1 = 1171.
            var nextHealSecond = (MaxStamina - SaveData.Instance.Stamina) * StaminaHealSeconds - (int)(AppData.Instance.NetworkTime - SaveData.Instance.LastStaminaHealTime).TotalSeconds + 1;
            Util.Debugs.DebugLogPanel.AddLog($"{nextHealSecond}秒後に通知");
            UniLocalNotification.Register(nextHealSecond, "鮮度が全回復しました", "鮮度全快");
        }
    }

    /// <summary>ゲージをリセット</summary>
    public void ResetGuage()
    {
        Guage.SetValue(SaveData.Instance.Stamina);
        // All notifications are cancelled first; one is registered again below only when stamina
        // is short, network time is ready and notifications are enabled.
        UniLocalNotification.CancelAll();

        //タイマー表示
        if (SaveData.Instance.Stamina < MaxStamina)
        {
            if (AppData.Instance.IsCompleteNtp)
            {
                //鮮度値回復タイマー
                TimerText = (StaminaHealSeconds - 1) - (byte)(AppData.Instance.NetworkTime - SaveData.Instance.LastStaminaHealTime).TotalSeconds;

                SetNotification();
            }
            else
            {
                //鮮度値回復タイマー
                Timer.text = "";
            }
        }
        else
        {
            //鮮度値回復タイマー
            Timer.text = "";
        }
    }

    private double TimerText
    {
        // The double is truncated to int before being padded to three characters.
        set { Timer.text = $"あと {CustomText.RichBlankFill((int)value, 3)}"; }
    }
}
