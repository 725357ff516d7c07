/*
 * Runs the title screen and decides where the first button press leads. Start shows the app
 * version and initializes local notifications. It also closes the logo scene if it is still
 * loaded, then waits for the sound manager before enabling the button. TitleButton applies the
 * saved volumes and then goes, in priority order, to one of five places. These are the
 * terms-of-service prompt, a resumed battle, the ending, the map, or a first-time opening.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Util.Scenes;
using Util.Singleton;
using Util.Sounds;
using Util.UI;
using Util.UI.Buttons;

public class TitleController : MonoBehaviour
{
    [SerializeField] private QuestionWindow TermsOfServiceWindow;//利用規約

    [SerializeField] private InputUserNameWindowController _InputUserNameWindowController;

    [SerializeField] private Text Version;

    [SerializeField] private Button _Button;

    /// <summary>
    /// タイトル画面の始まり
    /// 
    /// サウンドの準備ができるまで待ってから操作を許可する
    /// </summary>
    /// <returns></returns>
    private IEnumerator Start()
    {
        //Verの表示
        Version.text = $"Ver {Application.version}";
        //プッシュ通知の初期化
        UniLocalNotification.Initialize();
        //撤去できる場合
        if (SceneUtil.IsLoaded(Scene._Logo))
        {
            //ロードシーンを撤去する
            SceneController.Instance.CloseScene(Scene._Logo);
        }

        // The button stays disabled until the SoundManager singleton exists, because TitleButton
        // uses it immediately.
        yield return new WaitUntil(() => SoundManager.Instance != null);
        //操作許可
        _Button.enabled = true;
    }

    /// <summary>
    /// ゲーム画面へ移行するボタン
    /// </summary>
    public void TitleButton()
    {
        //セーブ内容から音量を設定
        SoundManager.Instance.ChangeBGMVolume(SaveData.Instance.BGMVolue);
        SoundManager.Instance.ChangeSEVolume(SaveData.Instance.SEVolume);

        //利用規約の承認
        if (!SaveData.Instance.IsTermsOfService)
        {
            TermsOfServiceWindow.gameObject.SetActive(true);
            TermsOfServiceWindow.OnPress = isAgreed =>
            {
                //名前入力窓へ
                if (isAgreed)
                {
                    _InputUserNameWindowController.IsEnable = true;
                }
                //メッセージ窓への遷移
                else
                {
                    //メッセージ窓を作成
                    WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message
                        = $"{ConstValue.AppName}をプレイするには\n｢利用規約｣の同意が必要です";
                }
            };
            // IsPress is set to false only in branches that stay on the title screen with a window
            // open; branches that change scene leave it as it is.
            SelectableController.IsPress = false;
        }
        //OP再生済みか
        else if (SaveData.Instance.IsOpeningEnd)
        {
            //戦闘途中か
            if (SaveData.Instance.IsBattling)
            {
                //メッセージ窓を作成
                var message = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
                message.GetComponentInChildren<CustomButton>().AfterPressOff = false;
                message.Message = "バトル中断データがあるので再開します";
                // The battle scene is loaded only when the message window is destroyed, not when
                // it is created.
                message.DestroyEvent = () => SceneController.Instance.FadeChangeScene(Scene._Battle);
                SelectableController.IsPress = false;
            }
            //エンディング中か
            else if (SaveData.Instance.IsGotoEnding)
            {
                SceneController.Instance.FadeChangeScene(Scene._Ending);
            }
            else
            {
                SceneController.Instance.FadeChangeScene(Scene._Map);
            }
        }
        else
        {
            //OP再生済みにする
            SaveData.Instance.IsOpeningEnd = true;
            // The opening flag is saved before the opening plays, so a later launch skips the
            // opening even if it is interrupted.
            SaveData.Instance.Save();
            // GotoScene tells the opening which scene to load once it finishes.
            OpeningController.GotoScene = Scene._Map;
            SceneController.Instance.FadeChangeScene(Scene._Opening);
        }
    }
}
