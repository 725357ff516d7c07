/*
 * Drives the fever button and its countdown. Each frame, once network time is synced, CheckState
 * compares it with the saved fever start to choose between fever, cooldown and ready. Fever asks
 * for confirmation and plays a video ad, and OnCloseMovie then stores the new start time and
 * saves.
 */
using System;
using Talvera.Ad.CYVINIX.Movie;
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Singleton;
using Util.Sounds;
using Util.UI;

/// <summary>
/// フィーバーコントローラー
/// </summary>
public class FeaverController : MonoBehaviour
{
    /// <summary>フィーバー時間</summary>
    public const int FeaverSeconds = 180;
    /// <summary>フィーバー可能までの時間</summary>
    const int FeaverCoolTime = 780;

    [SerializeField]
    Text Timer;
    [SerializeField]
    Button _Button;



    void Start()
    {
        // Calls Update once so the text and button are set before the first frame.
        Update();
    }


    void Update()
    {
        if (AppData.Instance.IsCompleteNtp)
        {
            CheckState();
        }
        else
        {
            Timer.text = "";
            _Button.interactable = false;
        }
    }

    /// <summary>
    /// フィーバーの状態チェック
    /// </summary>
    void CheckState()
    {
        // The cooldown is measured from the fever start, so after the 180-second fever there are
        // 600 more seconds of waiting.
        var elapsed = AppData.Instance.NetworkTime - SaveData.Instance.StartFeaver;
        if (elapsed.TotalSeconds < FeaverSeconds)
        {
            // Shows the remaining time as minutes and seconds, e.g. 30 seconds in prints 02:30.
            Timer.text = string.Format("フィーバー中\n残り {0}", (new TimeSpan(0, 0, FeaverSeconds) - elapsed).ToString("mm':'ss"));
            _Button.interactable = false;
        }
        else if (elapsed.TotalSeconds < FeaverCoolTime)
        {
            // E.g. 200 seconds after the start prints 09:40.
            Timer.text = string.Format("フィーバー可能まで\n残り {0}", (new TimeSpan(0, 0, FeaverCoolTime) - elapsed).ToString("mm':'ss"));
            _Button.interactable = false;
        }
        else
        {
            Timer.text = "";
            // Ready state: the button is enabled only when an ad is loaded.
            _Button.interactable = CYVINIXMovieManager.Instance.IsLoaded;
        }
    }



    /// <summary>
    /// フィーバー開始
    /// </summary>
    public void Fever()
    {
        var question = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
        question.Message = "フィーバー(動画広告視聴)を行うと\n3分間だけ\n技の閃きやすさとドロップ率が2倍になります\n動画広告を視聴しますか？";
        question.YesButton.AfterPressOff = false;
        question.OnPress = isYes =>
        {
            // Nothing happens on No or when no ad is loaded.
            if (isYes)
            {
                // 広告再生
                if (CYVINIXMovieManager.Instance.IsLoaded)
                    CYVINIXMovieManager.Instance.Show(OnCloseMovie);
            }
        };
    }

    /// <summary>
    /// 広告終了時
    /// </summary>
    void OnCloseMovie()
    {
        SelectableController.IsPress = false;

        // メッセージ
        var message = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
        message.Message = "フィーバーしました";

        message.DestroyEvent = () =>
        {
            SaveData.Instance.StartFeaver = AppData.Instance.NetworkTime;
            SaveData.Instance.Save();

            enabled = true;
            // 開始
            Update();
        };

        // Stores the start time now, and DestroyEvent stores it again when the message closes, so
        // the countdown runs from that later time.
        SaveData.Instance.StartFeaver = AppData.Instance.NetworkTime;
        SaveData.Instance.Save();
    }
}
