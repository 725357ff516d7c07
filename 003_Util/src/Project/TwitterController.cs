/*
 * Asks the player in a question window whether to tweet. On yes, it hands
 * CoroutineUtil.WaitInOrder an action that registers a one-time share callback and posts the
 * message with an image under persistentDataPath, together with the screenshot routine that uses
 * the same file name. The callback only stores its result in ShareResult. When the app resumes
 * from pause with a result stored, CompleteShare heals stamina at most once per network-time day,
 * then clears the result and releases SelectableController.IsPress.
 */
using Util.Coroutines;
using Util.Screens;
using Util.Singleton;
using Util.UI;
using System;
using UnityEngine;

namespace Project
{
    public class TwitterController : MonoBehaviour
    {
        [SerializeField]
        private ScreenShotOption[] ScreenShotOptions;

        private bool? ShareResult;

        /// <summary>回復量</summary>
        private const byte Heal = 5;

        public void Twitter()
        {
            Twitter(null);
        }

        public void Twitter(string addMessage)
        {
            // The extra text and its trailing newline are added only when addMessage is non-empty,
            // so Twitter() posts the fixed text alone.
            string message = $"{(string.IsNullOrEmpty(addMessage) ? "" : $"{addMessage}\n")}ごはんのおかずで戦うRPG！おかずサーガ" + "\nhttp://www.studio.example/products/games/ros/\n#おかずサーガ";

            QuestionWindow window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
            window.Message = $"ツイートすると鮮度が{Heal}回復します\n※鮮度回復は1日1回までです";
            window.YesButton.AfterPressOff = false;
            window.OnPress = (isYes) =>
            {
                if (isYes)
                {
                    string file = "shere.png";
                    StartCoroutine(CoroutineUtil.WaitInOrder(
                        new Action(() =>
                        {
                            var lockObj = new object();

                            // コールバック設定
                            SocialConnector.Callback = (bool isSend, SocialConnector.ServiceType activityType, string stringActivityType) =>
                            {
                                //ロックを掛けてお互いに処理が終了するまで待つ
                                lock (lockObj)
                                {
                                    ShareResult = isSend;
                                }
                                // The callback removes itself after one result, so a later post
                                // needs a new Twitter call to be observed.
                                SocialConnector.Callback = null;
                            };
                            // シェア
                            SocialConnector.PostMessage(SocialConnector.ServiceType.Twitter, message, null, $"{Application.persistentDataPath}/{file}");
                        }),
                        ScreenShotUtil.SynthesisCaptchaScreen(null, file, ScreenShotOptions)));
                }
            };
        }

        private void OnApplicationPause(bool pause)
        {
            // This runs only on resume and only once the callback has stored a result; otherwise
            // the stored value stays null and nothing happens.
            if (!pause && ShareResult.HasValue)
            {
                CompleteShare(ShareResult.Value);
            }
        }

        private void CompleteShare(bool result)
        {
            // TweetDate is compared with midnight of the network day. A tweet stored as yesterday
            // 23:00 is earlier, so the player heals; one stored as today 08:00 is not.
            if (result && SaveData.Instance.TweetDate < AppData.Instance.NetworkTime.Date)
            {
                // 共有した日時更新
                SaveData.Instance.TweetDate = AppData.Instance.NetworkTime;

                // The message shows the value HealStamina returns, not the constant Heal.
                WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = $"鮮度が{StaminaController.Instance.HealStamina(Heal)}回復しました";
            }
            // These two lines run whether or not the share succeeded, so a cancelled share also
            // clears the result and the press lock.
            ShareResult = null;
            SelectableController.IsPress = false;
        }
    }
}
