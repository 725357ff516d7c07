/*
 * Runs the options screen. Start copies saved settings from SaveData and SoundManager into
 * sliders, paired Yes/No toggles and difficulty images, then fades out the loading window. The UI
 * handlers write each changed setting into SaveData and call WaitSave, which holds the save back:
 * every change restarts a one-second coroutine, and WaitSaveCoroutine is non-null only while a
 * save is pending. Actions that save at once or leave the scene stop that pending coroutine first,
 * and OnDestroy saves if one is still waiting. Confirmations run through QuestionWindow callbacks,
 * and the ad-off purchase hooks product index 3 while the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Util;
using Util.Coroutines;
using Util.Sounds;
using Util.Scenes;
using System.Collections;
using Util.Singleton;
using Util.Purchasing;

/// <summary>
/// Reads and writes the SaveData and SoundManager singletons directly, so every change made here
/// affects the whole game at once.
/// </summary>
public class OptionController : MonoBehaviour {

    /// <summary>
    /// BGMのスライダー
    /// </summary>
    [SerializeField]
    Slider BGMSlider;

    /// <summary>
    /// SEのスライダー
    /// </summary>
    [SerializeField]
    Slider SESlider;

    /// <summary>
    /// Each of these Toggle arrays needs at least two elements, because Start indexes 0 and 1
    /// without checking the length.
    /// </summary>
    [SerializeField]
    Toggle[] Notification;
    [SerializeField]
    Toggle[] WaveWait;
    [SerializeField]
    Toggle[] ConfirmAllNormalAttack;
    [SerializeField]
    Toggle[] ConfirmRepeatCommand;
    [SerializeField]
    Toggle[] ConfirmGathas;
    /// <summary>
    /// Index 0 marks Normal and index 1 marks Hard, and Start and ChangeDifficulty keep exactly one
    /// of them enabled for those two values.
    /// </summary>
    [SerializeField]
    Image[] Difficultys;

    /// <summary>
    /// ユーザー名変更ウィンドウ。Unity側から変更
    /// </summary>
    [SerializeField]
    InputUserNameWindowController _InputUserNameWindowController;

    /// <summary>
    /// リストア購入ボタン
    /// </summary>
    [SerializeField]
    GameObject RestoreButton;

    /// <summary>
    /// 広告表示オフ
    /// </summary>
    [SerializeField]
    GameObject MovieOff;
    /// <summary>
    /// 広告表示オフ
    /// </summary>
    [SerializeField]
    GameObject MovieOffWithPenalty;

    /// <summary>
    /// 未読情報があることを示すNewアイコン
    /// </summary>
    [SerializeField]
    Image NewTips;

    /// <summary>
    /// Set by WaitSave and cleared either by its own callback after saving or by any code that
    /// saves or deletes at once. OnDestroy treats a non-null value as an unsaved change.
    /// </summary>
    IEnumerator WaitSaveCoroutine;

    void Start() {
        //スライダーの値を初期化
        BGMSlider.value = SoundManager.Instance.BGMVolume;
        SESlider.value = SoundManager.Instance.SEVolume;

        //ConfirmFlagの値をみてチェックの有無を決める
        //size 2でYesが0,Noが1
        if (SaveData.Instance.IsNotification) {
            Notification[0].isOn = true;
            Notification[1].isOn = false;
        } else {
            Notification[0].isOn = false;
            Notification[1].isOn = true;
        }

        if (SaveData.Instance.IsWaveWait) {
            WaveWait[0].isOn = true;
            WaveWait[1].isOn = false;
        } else {
            WaveWait[0].isOn = false;
            WaveWait[1].isOn = true;
        }

        if (SaveData.Instance.IsConfirmAllNormalAttack) {
            ConfirmAllNormalAttack[0].isOn = true;
            ConfirmAllNormalAttack[1].isOn = false;
        } else {
            ConfirmAllNormalAttack[0].isOn = false;
            ConfirmAllNormalAttack[1].isOn = true;
        }

        if (SaveData.Instance.IsConfirmRepeatCommand) {
            ConfirmRepeatCommand[0].isOn = true;
            ConfirmRepeatCommand[1].isOn = false;
        } else {
            ConfirmRepeatCommand[0].isOn = false;
            ConfirmRepeatCommand[1].isOn = true;
        }

        if (SaveData.Instance.IsConfirmGathas) {
            ConfirmGathas[0].isOn = true;
            ConfirmGathas[1].isOn = false;
        } else {
            ConfirmGathas[0].isOn = false;
            ConfirmGathas[1].isOn = true;
        }

        // A stored difficulty that is neither Normal nor Hard leaves both images as they are in
        // the scene.
        switch ((ConstValue.Difficulty)SaveData.Instance.Difficulty) {
            case ConstValue.Difficulty.Normal:
                Difficultys[0].enabled = true;
                Difficultys[1].enabled = false;
                break;
            case ConstValue.Difficulty.Hard:
                Difficultys[0].enabled = false;
                Difficultys[1].enabled = true;
                break;
        }

        // The restore button is hidden on every open, whatever the purchase state.
        RestoreButton.SetActive(false);

        // Only 0 hides both ad-off buttons. It is the value OnCompletePurchase stores. 255 and
        // every other count show both buttons, because case 255 falls into default.
        switch (SaveData.Instance.StageClearMovieCount) {
            case 0:
                //広告を見ない設定なら動画見ないボタン押した人
                MovieOff.SetActive(false);
                MovieOffWithPenalty.SetActive(false);
                break;
            case 255:
            default:
                //既定値なら両方
                MovieOff.SetActive(true);
                MovieOffWithPenalty.SetActive(true);
                break;
        }

        // When NewTips is null, the lifted comparison 0 < null is false, so the icon stays hidden.
        // It also stays hidden for an empty list; a list of 3 shows it.
        NewTips.enabled = 0 < SaveData.Instance.NewTips?.Count;

        // Fades out only after every widget holds its saved value.
        NowLoadingWindow.Instance.FadeOut();
    }

    //ui側からBGMの音量を変更するイベントトリガー
    public float BGMVolume {
        // Write-only, so it serves only as an event target. It stores the value, applies it to
        // playback at once, and leaves writing to storage to the delayed save.
        set {
            SaveData.Instance.BGMVolue = value;
            SoundManager.Instance.ChangeBGMVolume(value);

            WaitSave();
        }
    }

    //ui側からSEの音量を変更するイベントトリガー
    public float SEVolume {
        set {
            SaveData.Instance.SEVolume = value;
            SoundManager.Instance.ChangeSEVolume(value);

            WaitSave();
        }
    }

    //ui側から通知設定の値を変更するイベントトリガー
    public void IsNotification(bool value) {
        // The flag is stored before the branch, so a later save keeps it whichever way the branch
        // goes.
        SaveData.Instance.IsNotification = value;

        // Turning the option off cancels every scheduled local notification. Turning it on
        // schedules a stamina notification again, but only while stamina is below MaxStamina.
        if (!value) {
            //庭消し
            UniLocalNotification.CancelAll();
        } else {
            //改めて通知設定
            if(SaveData.Instance.Stamina < StaminaController.MaxStamina) {
                //スタミナが満杯ならクリック時に通知設定される
                StaminaController.Instance.SetNotification();
            }
        }

        WaitSave();
    }

    //ui側からWaveCoomandFlagの値を変更するイベントトリガー
    public void IsWaveWait(bool value) {
        SaveData.Instance.IsWaveWait = value;

        WaitSave();
    }

    //ui側からConfilrmAllcommandFlagの値を変更するイベントトリガー
    public void IsConfirmAllNormalAttack(bool value) {
        SaveData.Instance.IsConfirmAllNormalAttack = value;

        WaitSave();
    }

    //ui側からConfirmRepeatCommandの値を変更するイベントトリガー
    public void IsConfirmRepeatCommand(bool value) {
        SaveData.Instance.IsConfirmRepeatCommand = value;

        WaitSave();
    }

    //ui側からConfirmGathasの値を変更するイベントトリガー
    public void IsConfirmGathas(bool value) {
        SaveData.Instance.IsConfirmGathas = value;

        WaitSave();
    }

    /// <summary>
    /// 難易度変更
    /// </summary>
    /// <param name="difficulty"></param>
    public void ChangeDifficulty(int difficulty) {
        // Picking the difficulty that is already saved does nothing: no window, no image change.
        if (difficulty != SaveData.Instance.Difficulty) {

            ConstValue.Difficulty newDifficulty = (ConstValue.Difficulty)difficulty;

            // If a change is not yet allowed, only an explanatory message appears and nothing is
            // stored.
            if (SaveData.Instance.IsCanChangeDifficulty) {
                // The images switch before the player confirms, as a preview. The callback below
                // redraws them from SaveData, so answering No puts back the saved mode.
                switch (newDifficulty) {
                    case ConstValue.Difficulty.Normal:
                        Difficultys[0].enabled = true;
                        Difficultys[1].enabled = false;
                        break;
                    case ConstValue.Difficulty.Hard:
                        Difficultys[0].enabled = false;
                        Difficultys[1].enabled = true;
                        break;
                }

                var win = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
                win.Message = string.Format("モードを{0}に変更します\n" +
                                            "モードが{1}の間\n敵のHPとドロップ率が2倍になります\n" +
                                            "※進捗状況は共有されます\nよろしいですか？",
                                            ConstValue.ToDisplayString(newDifficulty), ConstValue.ToDisplayString(ConstValue.Difficulty.Hard));
                win.OnPress = isYes => {
                    if (isYes) {
                        SaveData.Instance.Difficulty = (byte)newDifficulty;

                        // This save happens at once, so the pending delayed save is stopped and
                        // cleared. That also keeps OnDestroy from saving again.
                        if (WaitSaveCoroutine != null) {
                            StopCoroutine(WaitSaveCoroutine);
                            WaitSaveCoroutine = null;
                        }
                        SaveData.Instance.Save();

                        WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = string.Format("モードを{0}に変更しました", ConstValue.ToDisplayString(newDifficulty));
                    }

                    // Runs for both Yes and No, so the images always end up matching the stored
                    // difficulty.
                    switch ((ConstValue.Difficulty)SaveData.Instance.Difficulty) {
                        case ConstValue.Difficulty.Normal:
                            Difficultys[0].enabled = true;
                            Difficultys[1].enabled = false;
                            break;
                        case ConstValue.Difficulty.Hard:
                            Difficultys[0].enabled = false;
                            Difficultys[1].enabled = true;
                            break;
                    }
                };

            } else {
                var win = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
                win.Message = string.Format("モードを{0}にすると\n" +
                                            "敵のHPとドロップ率が2倍になります\n" +
                                            "{1}に変更するには\n" +
                                            "1度{2}でクリアする必要があります",
                                            ConstValue.ToDisplayString(ConstValue.Difficulty.Hard), ConstValue.ToDisplayString(ConstValue.Difficulty.Hard), ConstValue.ToDisplayString(ConstValue.Difficulty.Normal));
            }
        }
    }

    /// <summary>
    /// セーブするまで1秒待つ
    /// </summary>
    void WaitSave() {
        // Restarting the coroutine merges bursts of changes. For example, three slider moves 0.3
        // seconds apart give one save, one second after the last move.
        if (WaitSaveCoroutine != null) {
            StopCoroutine(WaitSaveCoroutine);
        }
        WaitSaveCoroutine =
            CoroutineUtil.WaitForSeconds(1, () => {
                //1秒経過したら
                SaveData.Instance.Save();//セーブする
                // Clearing the field marks that nothing is pending, so OnDestroy and the
                // immediate-save paths skip the extra save.
                WaitSaveCoroutine = null;
            });
        StartCoroutine(WaitSaveCoroutine);
    }

    /// <summary>
    /// データ削除
    /// </summary>
    public void DataReset() {
        // Deleting needs two Yes answers in a row. A No at either step closes the flow without
        // touching data.
        var win = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
        win.Message = "セーブデータは復元できません！\n本当によろしいですか？";
        win.OnPress = isYes => {
            if (isYes) {
                var win2 = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
                win2.Message = "本当に本当によろしいですか？";
                win2.OnPress = isYesAgain => {
                    if (isYesAgain) {
                        // The pending save is stopped and cleared before Delete. Otherwise the
                        // delayed Save, or the one in OnDestroy, could write the old data back
                        // after deletion.
                        if (WaitSaveCoroutine != null) {
                            StopCoroutine(WaitSaveCoroutine);
                            WaitSaveCoroutine = null;
                        }
                        SaveData.Instance.Delete();
                        SceneController.Instance.GotoTitle();
                    }
                };
            }
        };
    }

    /// <summary>
    /// データを引き継ぐ
    /// </summary>
    public void DataTakeoverNewGame() {
        // Allowed only when the stored takeover date falls on an earlier day than the network
        // date. A second try on the same network day shows the once-a-day message.
        if(SaveData.Instance.TakeOverDate < AppData.Instance.NetworkTime.Date) {
            var win = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
            win.Message = "以下データを引き継いで新しく始めます\n" +
                            "・キャラ\n" +
                            "・装備\n" +
                            "・陣形\n" +
                            "・食券\n" +
                            "・ずかん\n" +
                            "・アーカイブ\n" +
                            "・Tips\n" +
                            "※1日1回しか行えません\n" +
                            "本当によろしいですか？";
            win.OnPress = isYes => {
                if (isYes) {
                    var win2 = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
                    win2.Message = "本当に本当によろしいですか？";
                    win2.YesButton.AfterPressOff = false;
                    win2.OnPress = isYesAgain => {
                        if (isYesAgain) {
                            // As with deletion, a pending delayed save must not run after the
                            // takeover rewrites SaveData.
                            if (WaitSaveCoroutine != null) {
                                StopCoroutine(WaitSaveCoroutine);
                                WaitSaveCoroutine = null;
                            }
                            SaveData.Instance.DataTakeoverNewGame();
                            SceneController.Instance.GotoTitle();
                        }
                    };
                }
            };
        } else {
            WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = "強くてニューゲームは\n1日1回しか行なえません";
        }
    }

    /// <summary>
    /// 終了か何かの拍子にデータ保存
    /// </summary>
    void OnDestroy() {
        // Flushes a change still inside its one-second wait when the screen is destroyed, so a
        // quick exit does not lose it.
        if (WaitSaveCoroutine != null) {
            //PlayerDataをセーブするコルーチンが動いていたら強制的にセーブ
            SaveData.Instance.Save();
        }
    }

    /// <summary>
    /// ユーザー名変更押した
    /// </summary>
    public void Rename() {
        _InputUserNameWindowController.IsEnable = true;
    }

    /// <summary>
    /// スタミナ回復
    /// </summary>
    public void Stamina() {
        StaminaController.Instance.FullHeal("");
    }

    /// <summary>
    /// 動画を見ない
    /// </summary>
    public void DontShowMovie() {
        // Buys product index 3, the same index whose completion event OnEnable subscribes to. The
        // result arrives through OnPurchaseComplete or OnPurchaseFailed.
        UnityIAPManager.Instance.Purchase(3);
    }

    /// <summary>
    /// ペナルティありで動画を見ない
    /// </summary>
    public void DontShowMovieWithPenalty() {
        var win = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
        // Here 255 means ads are off. Any other count means they are on, and both branches save at
        // once rather than through WaitSave.
        if (SaveData.Instance.StageClearMovieCount == 255) {
            //OFF
            win.Message = "広告表示をONにするとバトル後に\n" +
                            "時々バナーが表示されるようになるかわりに\n" +
                            "バトル中に４倍速・８倍速、オートBの\n" +
                            "機能を使えるようになります\n" +
                            "広告表示をONにしますか？";
            win.OnPress = isYes => {
                if (isYes) {
                    SaveData.Instance.StageClearMovieCount = SaveData.NextMovieCount;
                    SaveData.Instance.Save();

                    WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = "広告表示をONにしました";
                }
            };
        } else {
            //ON
            win.Message = "広告表示をOFFに戻しますか？";
            win.OnPress = isYes => {
                if (isYes) {
                    // Going back to 255 also lowers a BattleSpeed above 2 to 2; for example, 4
                    // becomes 2. This ties the faster speeds to ads being on, as the ON message
                    // describes.
                    SaveData.Instance.StageClearMovieCount = 255;
                    if (2 < SaveData.Instance.BattleSpeed) {
                        SaveData.Instance.BattleSpeed = 2;
                    }
                    SaveData.Instance.Save();

                    WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = "広告表示をOFFにしました";
                }
            };
        }
    }

    /// <summary>
    /// The subscriptions are paired with OnDisable so that a disabled or destroyed screen does not
    /// keep receiving purchase events.
    /// </summary>
    void OnEnable() {
        UnityIAPManager.Instance.PurchaseProducts[3]._OnCompletePurchase += OnPurchaseComplete;
        UnityIAPManager.Instance._OnPurchaseFailed += OnPurchaseFailed;
    }

    void OnDisable() {
        UnityIAPManager.Instance.PurchaseProducts[3]._OnCompletePurchase -= OnPurchaseComplete;
        UnityIAPManager.Instance._OnPurchaseFailed -= OnPurchaseFailed;
    }

    void OnPurchaseFailed() {
        // Resets the shared press flag so that buttons respond again after a failed purchase.
        Util.UI.SelectableController.IsPress = false;
    }

    /// <summary>
    /// Updates only this screen. Storing the purchased state is done by the static
    /// OnCompletePurchase, which sets the count to 0 that Start reads as "hide both buttons".
    /// </summary>
    void OnPurchaseComplete() {
        WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = "広告表示をOFFにしました";
        MovieOff.SetActive(false);
        MovieOffWithPenalty.SetActive(false);
    }

    /// <summary>
    /// Static, so it can record the purchase without an OptionController instance. It saves at once
    /// instead of waiting.
    /// </summary>
    public static void OnCompletePurchase() {
        SaveData.Instance.StageClearMovieCount = 0;
        SaveData.Instance.Save();
    }

    /// <summary>
    /// リストア購入
    /// </summary>
    public void Restore() {
        // Starts a restore of past purchases. Any callback that follows comes from
        // UnityIAPManager, not from this class.
        UnityIAPManager.Instance.RestorePurchases();
    }

    /// <summary>
    /// ランキングに戦力を送信
    /// </summary>
    public void SendScore() {
        var win = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
        win.Message = "総合戦力をランキングに送信します\n" +
                        "※最高値がランキングに表示されます\n" +
                        "認証できていない場合送信できません";
        win.OnPress = isYes => {
            if (isYes) {
                var loadingWindow = WindowManager.Instance.CreateWindow(WindowManager.Window.NowLoading);
                // Adds up battle power over the party and skips empty slots. For example, 1200,
                // null and 800 send 2000.
                var sumBattlePower = 0;
                foreach (var data in SaveData.Instance.PartyMember) {
                    if (data != null) {
                        sumBattlePower += data.BattlePower;
                    }
                }
                // The callback closes the loading window and then reports success with the score,
                // or failure.
                SocialUtil.SendScore("LEADERBOARD_ID_PLACEHOLDER", sumBattlePower, complete => {
                    Destroy(loadingWindow);
                    var resultWindow = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
                    resultWindow.Message = complete ? string.Format("{0}で送信に成功しました", sumBattlePower) : "送信に失敗しました";
                    // The leaderboard opens only after the result message closes, and only if
                    // sign-in succeeded and the network is reachable.
                    resultWindow.DestroyEvent = () => {
                        if (AppData.Instance.Authentication == AppData.AuthenticationState.Success && Application.internetReachability != NetworkReachability.NotReachable) {
                            SocialUtil.ShowLeaderboad();
                        }
                    };
                });
            }
        };
    }
}
