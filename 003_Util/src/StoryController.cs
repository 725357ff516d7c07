/*
 * Plays a story scene of text pages with left, center and right portraits. OpenStory stores the
 * stage, story kind and destination scene in static fields and fades into the story scene, so it
 * must run before that scene's Start reads them. Start picks the matching scenario ids from the
 * current stage, loads the story CSV and each needed sprite once, and pads loading to at least
 * half a second. It then builds the TextController, whose finishing callback leaves for the stored
 * scene. Update, Next and Back then drive the text while ChangeAther syncs portraits, page counter
 * and frames to the current row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util.Sounds;
using Util.Scenes;
using Util.Singleton;
using Util.Tasks;
using Util.UI;

public class StoryController : MonoBehaviour
{
    private static short StageId;
    private static StoryType Type;
    private static Scene GotoScene;

    /// <summary>
    /// Null until Start's async load finishes; Update and OnApplicationPause check for that, while
    /// Next and Back use it without a check.
    /// </summary>
    private Util.UI.Texts.TextController.TextController _TextController;

    [SerializeField]
    private UnityEngine.UI.Image LeftImage;
    [SerializeField]
    private UnityEngine.UI.Image CenterImage;
    [SerializeField]
    private UnityEngine.UI.Image RightImage;
    [SerializeField]
    private UnityEngine.UI.Text _Text;
    [SerializeField]
    private Button BackButton;
    [SerializeField]
    private UnityEngine.UI.Text Page;
    [SerializeField]
    private UnityEngine.UI.Image[] Frames;
    /// <summary>
    /// Holds one frame type per loaded story row, in row order, so it can be indexed by the
    /// displayed row index.
    /// </summary>
    private List<StoryData.FrameType> FrameIndexs;

    public static void OpenStory(short stageId, StoryType type, Scene gotoScene)
    {
        StageId = stageId;
        Type = type;
        GotoScene = gotoScene;
        SceneController.Instance.FadeChangeScene(Scene._Story, stopSe: SE._4_Win);
    }

    private void Start()
    {
        var cancel = new System.Threading.CancellationTokenSource();
        // The task is registered under the Story task key, and each await below receives its
        // cancellation source.
        TaskController.Instance.TaskRun((int)ConstValue.TaskKey.Story, cancel, async () =>
        {
            _Text.text = "";
            var start = DateTime.Now;

            // Stage data is picked by the stored StageId and the save data's current stage index.
            var stageData = AppData.Instance.StageDatas[StageId][SaveData.Instance.StageIndex];
            var storyIds = new List<short>();

            switch (Type)
            {
                case StoryType.Before:
                    storyIds.Add(stageData.BeforeScenario);
                    break;
                case StoryType.After:
                    storyIds.Add(stageData.AfterScenario);
                    break;
                // Both queues the before and after scenarios together, so one run shows both.
                case StoryType.Both:
                    storyIds.Add(stageData.BeforeScenario);
                    storyIds.Add(stageData.AfterScenario);
                    break;
            }

            var storyDatas = new List<StoryData>();
            FrameIndexs = new List<StoryData.FrameType>();

            var imagePaths = new Dictionary<string, string>();
            var storyDataCsv = await Util.CSVUtil.LoadCSVAsync(StoryData.CSVPath, cancel);
            // Rows are kept in the CSV's own order, not in storyIds order, so each row of either
            // scenario lands wherever it sits in the file.
            foreach (var row in Util.CSVUtil.SplitRow(storyDataCsv, true))
            {
                var data = new StoryData(Util.CSVUtil.SplitColumn(row, true));
                if (storyIds.Contains(data.StoryId))
                {
                    // imagePaths maps each distinct raw name to its resolved resource path, so a
                    // portrait used on several rows is loaded once; an empty name means no
                    // portrait.
                    if (!string.IsNullOrEmpty(data.LeftImagePath) && !imagePaths.ContainsKey(data.LeftImagePath))
                    {
                        imagePaths.Add(data.LeftImagePath, ImagePath(data.LeftImagePath));
                    }
                    if (!string.IsNullOrEmpty(data.CenterImagePath) && !imagePaths.ContainsKey(data.CenterImagePath))
                    {
                        imagePaths.Add(data.CenterImagePath, ImagePath(data.CenterImagePath));
                    }
                    if (!string.IsNullOrEmpty(data.RightImagePath) && !imagePaths.ContainsKey(data.RightImagePath))
                    {
                        imagePaths.Add(data.RightImagePath, ImagePath(data.RightImagePath));
                    }

                    storyDatas.Add(data);
                    FrameIndexs.Add(data._FrameType);
                }
            }

            // The loaded sprites are looked up by the same raw names used as keys in imagePaths.
            var images = await Util.ResourcesUtil.LoadAsync<string, Sprite>(imagePaths, cancel);
            foreach (var data in storyDatas)
            {
                if (!string.IsNullOrEmpty(data.LeftImagePath))
                {
                    data.LeftImage = images[data.LeftImagePath];
                }
                if (!string.IsNullOrEmpty(data.CenterImagePath))
                {
                    data.CenterImage = images[data.CenterImagePath];
                }
                if (!string.IsNullOrEmpty(data.RightImagePath))
                {
                    data.RightImage = images[data.RightImagePath];
                }
            }

            // Waits out what is left of 500 ms since start; for example, a 320 ms load waits 180
            // ms more, keeping the loading screen up for a minimum time.
            await Util.Tasks.UniTaskUtil.Delay(cancel, 500 - (int)(DateTime.Now - start).TotalMilliseconds);

            // All rows form one sentence block; each row carries its text and three portraits in
            // left, center, right order, which ChangeAther reads by position 0 to 2.
            _TextController = new Util.UI.Texts.TextController.TextController(new List<Util.UI.Texts.TextController.TextSentencesData> { new Util.UI.Texts.TextController.TextSentencesData(
                storyDatas.ConvertAll((data) => new Util.UI.Texts.TextController.TextRowData(
                    data.Text,
                    new Util.UI.Image.SpriteColor[]
                    {
                        new Util.UI.Image.SpriteColor(data.LeftImage),
                        new Util.UI.Image.SpriteColor(data.CenterImage),
                        new Util.UI.Image.SpriteColor(data.RightImage)
                    }
                )), () => {
                    // Runs when the text is finished: sets the press flag, then fades to the scene
                    // saved by OpenStory.
                    SelectableController.IsPress = true;
                    SceneController.Instance.FadeChangeScene(GotoScene);
                }
            ) },
                textSpeed: 30
            );
            // Shows the first row's portraits and page before the loading screen fades out.
            ChangeAther();

            SoundManager.Instance.PlayBGM(BGM.Map1, false);
            NowLoadingWindow.Instance.FadeOut();
        });
    }

    private string ImagePath(string imagePath)
    {
        // The placeholder name resolves to the face chosen in the save data.
        if (imagePath.Equals("<Player>"))
        {
            return AllyData._FacePath(SaveData.Instance.FaceId);

        }
        else if (imagePath.StartsWith("face_") && !(imagePath.Length > 8))
        {
            // Names starting with face_ and at most 8 characters, such as face_01, come from the
            // shared ally face folder; longer ones like face_boss fall through to the story
            // folder.
            return $"Common/Sprites/Ally/Face/{imagePath}";
        }
        else
        {
            return $"Story/Sprites/{imagePath}";
        }
    }

    private void Update()
    {
        if (_TextController != null)
        {
            // Each frame takes the text the controller says to show at this moment.
            _Text.text = _TextController.DisplayText();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (_TextController != null)
        {
            // Typing is paused while the app is in the background and restarted on return.
            if (pause)
            {
                _TextController.Pause();
            }
            else
            {
                _TextController.Restart();
            }
        }
    }

    public void Next()
    {
        _Text.text = _TextController.Next();
        // With a non-empty list, stepping forward enables Back and refreshes the portraits.
        if (0 < _TextController.TextDataList.Count)
        {
            BackButton.interactable = true;
            ChangeAther();
        }
    }

    public void Back()
    {
        _Text.text = _TextController.Back();
        if (0 < _TextController.TextDataList.Count)
        {
            // Back stays enabled only while a previous row exists, that is, while the index is
            // above 0.
            BackButton.interactable = 0 < _TextController.DisplayData.Index;
            ChangeAther();
        }
    }

    private void ChangeAther()
    {
        // Skips the update once the index has run past the last row.
        if (_TextController.DisplayData.Index < _TextController.DisplayData.TextRowDataList.Count)
        {
            LeftImage.sprite = _TextController.DisplayData.DisplayData.SpriteColors[0].Sprite;
            LeftImage.color = _TextController.DisplayData.DisplayData.SpriteColors[0].Color;
            CenterImage.sprite = _TextController.DisplayData.DisplayData.SpriteColors[1].Sprite;
            CenterImage.color = _TextController.DisplayData.DisplayData.SpriteColors[1].Color;
            RightImage.sprite = _TextController.DisplayData.DisplayData.SpriteColors[2].Sprite;
            RightImage.color = _TextController.DisplayData.DisplayData.SpriteColors[2].Color;
            // Index is zero-based; for example, index 0 of 12 rows shows " 1 / 12", with the page
            // number padded to two characters.
            Page.text = $"{_TextController.DisplayData.Index + 1,2} / {_TextController.DisplayData.TextRowDataList.Count}";
            for (int i = 0; i < Frames.Length; i++)
            {
                // Frame i is shown when the row's frame type is Both or its numeric value equals i
                // + 1, so a value of 1 lights only Frames[0].
                Frames[i].enabled = FrameIndexs[_TextController.DisplayData.Index] == StoryData.FrameType.Both ||
                    (i + 1) == (byte)FrameIndexs[_TextController.DisplayData.Index];
            }
        }
    }

    /// <summary>
    /// Chooses which of the stage's scenarios Start queues.
    /// </summary>
    public enum StoryType : int
    {
        Before,
        After,
        Both
    }
}
