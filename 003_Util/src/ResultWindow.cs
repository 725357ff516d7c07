/*
 * Result window shown when a stage is cleared. It pages queued log lines seven at a time. On the
 * last click it disposes the log, counts down to an interstitial ad, and then leaves for the
 * after-story, the ending or the map. Show must run first, because it records the stage id that
 * Click uses to choose the story.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Util.Scenes;
using Util.Sounds;
using Util.Singleton;
using Util.UI;

public class ResultWindow : MessageWindow
{
    public static ResultWindow Instance;

    [SerializeField]
    Text Title = null;
    [SerializeField]
    Project.TwitterController Twitter = null;
    [SerializeField]
    Button TwitterButton = null;

    short OpenStory;

    public readonly Queue<string> LogStack = new Queue<string>();

    void Awake() => Instance = this;

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Instance = null;
    }

    /// <summary>
    /// リザルト表示
    /// </summary>
    public void Show(short stageId)
    {
        OpenStory = stageId;

        gameObject.SetActive(true);
        Title.text = $"{AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].Name} クリア！";
        if ( 0 < LogStack.Count )
        {
            SetMessage();
        }
        else
        {
            Message = "";
        }

        // Marks the ending as reached when the ending stage is cleared and the difficulty cannot
        // yet be changed.
        if ( OpenStory == StageData.EndingStage && !SaveData.Instance.IsCanChangeDifficulty )
        {
            SaveData.Instance.IsGotoEnding = true;
        }

        var addMessage = $"{AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].Name}をクリア！";
        TwitterButton.onClick.AddListener(() => Twitter.Twitter(addMessage));
    }

    /// <summary>
    /// クリックされた時の処理
    /// </summary>
    public void Click()
    {
        if ( 0 < LogStack.Count )
        {
            // Clears the shared press flag before showing the next page of logs.
            SelectableController.IsPress = false;
            SetMessage();
        }
        else
        {
            LogController.Instance.Dispose();

            Destroy(gameObject);

            // A counter of 0 or 255 is left alone. From 2 to 254 it drops by one per clear. At 1
            // the ad shows and the counter restarts at NextMovieCount, so a counter of 3 gives the
            // ad on the third clear.
            if ( 0 < SaveData.Instance.StageClearMovieCount && SaveData.Instance.StageClearMovieCount < (byte)255 )
            {
                if ( 1 == SaveData.Instance.StageClearMovieCount )
                {
                    SaveData.Instance.StageClearMovieCount = SaveData.NextMovieCount;
                    SaveData.Instance.Save();
                    SingletonMonoBehaviour<Talvera.Ad.CYVINIX.Banner.CYVINIXBannerManager>.Instance.ShowInterstitial(1);
                }
                else
                {
                    SaveData.Instance.StageClearMovieCount--;
                    SaveData.Instance.Save();
                }
            }

            // The after-story runs only when the stage row has a positive AfterScenario. The
            // ending stage then goes to the ending scene, and any other stage returns to the map.
            if ( 0 <= OpenStory && 0 < AppData.Instance.StageDatas[OpenStory][SaveData.Instance.StageIndex].AfterScenario )
            {
                if ( OpenStory == StageData.EndingStage )
                {
                    SaveData.Instance.IsGotoEnding = true;
                    SaveData.Instance.Save();

                    StoryController.OpenStory(OpenStory, StoryController.StoryType.After, Scene._Ending);
                }
                else
                {
                    StoryController.OpenStory(OpenStory, StoryController.StoryType.After, Scene._Map);
                }
            }
            else
            {
                SceneController.Instance.FadeChangeScene(Scene._Map, null, SE._4_Win);
            }
        }
    }

    public void SetMessage()
    {
        Message = string.Join("\n", GetMessage());
    }

    /// <summary>
    /// Lazy iterator: items leave the queue only when string.Join enumerates it, up to seven per
    /// page, so 10 logs show as 7 and then 3.
    /// </summary>
    IEnumerable<string> GetMessage()
    {
        var count = Mathf.Min(7, LogStack.Count);

        for ( int i = 0; i < count; i++ )
        {
            yield return LogStack.Dequeue();
        }
    }
}
