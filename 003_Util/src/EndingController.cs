/*
 * Plays the ending scroll, reusing the opening's scrolling behavior with the player's name filled
 * in. Start starts the ending music, fades out the loading window, and then runs two steps at
 * successive frame ends: it rebuilds the layout and starts the scroll. When the scroll finishes,
 * EndSlide either returns to the map or, when IsGotoEnding is set, offers a choice between
 * hard-core mode and rolling back to just before the final boss fight.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Scenes;
using Util.Singleton;
using Util.Sounds;
using Util.UI;
using Util.UI.Buttons;

public class EndingController : OpeningController
{
    [SerializeField] private QuestionWindow Window;

    protected override void Start()
    {
        SoundManager.Instance.PlayBGM(BGM.ed, false);
        // The name is substituted before the layout rebuild, so the measured text size includes
        // it.
        ScrollText.text = ScrollText.text.Replace("<UserName>", SaveData.Instance.UserName);
        NowLoadingWindow.Instance.FadeOut();
        // WaitInOrder runs the rebuild before StartMove, so the scroll starts on a layout already
        // sized for the final text.
        StartCoroutine(CoroutineUtil.WaitInOrder(null,
            CoroutineUtil.WaitForEndOfFrame(1, () => LayoutRebuilder.MarkLayoutForRebuild(Rect)),
            CoroutineUtil.WaitForEndOfFrame(1, () => StartMove())
        ));
    }

    protected override void EndSlide()
    {
        // IsPress stays true during the one-second wait and is set back to false only when the
        // choice window appears.
        SelectableController.IsPress = true;
        Time.timeScale = 1;
        if (SaveData.Instance.IsGotoEnding)
        {
            SoundManager.Instance.FadeOutBGM(2f, BGM.ed);
            StartCoroutine(CoroutineUtil.WaitForSeconds(1, () =>
            {
                SelectableController.IsPress = false;
                Window.gameObject.SetActive(true);
                // A true answer switches the save to hard-core and goes to the map. A false answer
                // opens a second question about rolling back.
                Window.OnPress = (bool isHardCore) =>
                {
                    if (isHardCore)
                    {
                        SaveData.Instance.GotoHardCore();
                        SceneController.Instance.FadeChangeScene(Scene._Map);
                    }
                    else
                    {
                        var rollBackWindow = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
                        rollBackWindow.Message = "ラスボス戦の直前に戻りますか？\n<size=24>※ラスボス戦で獲得したアイテムと閃いた技は無効になります</size>";
                        rollBackWindow.FontSize = 28;
                        rollBackWindow.YesButton.AfterPressOff = false;
                        rollBackWindow.OnPress += (bool isRollBack) =>
                        {
                            if (isRollBack)
                            {
                                SaveData.Instance.RollBack();
                                // The first choice window is destroyed before the map scene is
                                // loaded.
                                Destroy(Window.gameObject);
                                MapController.LogStack.Clear();
                                SceneController.Instance.FadeChangeScene(Scene._Map);
                            }
                        };
                    }
                };
            }));
        }
        else
        {
            // Without the ending flag there is no choice, and the map is loaded with the ending
            // BGM passed along.
            SceneController.Instance.FadeChangeScene(Scene._Map, BGM.ed);
        }
    }
}
