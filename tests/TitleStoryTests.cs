// Jobs 10-14: title routing, name and face, opening, ending, story.
using System;
using System.Linq;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Util.Layout;
using Util.Scenes;
using Util.Sounds;
using Util.UI;
using Util.UI.Buttons;
using Xunit;

public class TitleStoryTests : GameTest
{
    const string Declined = "おかずサーガをプレイするには\n｢利用規約｣の同意が必要です";
    const string Panel = "[TitleController/_InputUserNameWindowController/Panel] (shown)";

    public TitleStoryTests()
    {
        EngineHost.RegisterScene((int)Scene._Title, nameof(Scene._Title), BuildTitle);
        EngineHost.RegisterScene((int)Scene._Option, nameof(Scene._Option), () =>
            NameWindow(EngineHost.CreateSceneObject(nameof(OptionController), typeof(OptionController)).transform));
        EngineHost.RegisterScene((int)Scene._Opening, nameof(Scene._Opening), () => Crawl(typeof(OpeningController), "Long ago"));
        EngineHost.RegisterScene((int)Scene._Ending, nameof(Scene._Ending), () =>
            Crawl(typeof(EndingController), "Thanks <UserName>").Find("Window").gameObject.SetActive(false));
        EngineHost.RegisterScene((int)Scene._Story, nameof(Scene._Story), () =>
        {
            var story = EngineHost.CreateSceneObject(nameof(StoryController), typeof(StoryController)).GetComponent<StoryController>();
            GameScenes.Set(story, "Frames", new[] { "Left", "Middle", "Right" }.Select(n => Child<Image>(story.transform, n + "Frame")).ToArray());
        });
    }

    // ---- 10 title ----

    [Fact]
    public void NewSaveAsksTermsAndYesOpensNameWindow()
    {
        Title();
        Find<TitleController>().TitleButton();
        Assert.Contains("[TitleController/TermsOfServiceWindow] (shown)", Output);
        Assert.DoesNotContain(Panel, Output);
        Find<QuestionWindow>().Answer(true);
        Assert.Contains(Panel, Output);
    }

    [Fact]
    public void DecliningTermsShowsWhyAndKeepsTitle()
    {
        Title();
        Find<TitleController>().TitleButton();
        Find<QuestionWindow>().Answer(false);
        EngineHost.RunFrames(30);
        Assert.True(Printed("[WindowManager/MessageWindow(Clone)/text] " + Declined));
        Assert.DoesNotContain(Panel, Output);
        Assert.False(SaveData.Instance.IsTermsOfService);
        Assert.True(SceneLoaded(Scene._Title));
    }

    [Theory]
    [InlineData(false, Scene._Map)]
    [InlineData(true, Scene._Ending)]
    public void ConsentedTitleOpensMapOrEnding(bool ending, Scene next)
    {
        Saved(s => { Consented(s); s.IsGotoEnding = ending; s.BGMVolue = 0.25f; });
        Title();
        Find<TitleController>().TitleButton();
        Assert.Equal(0.25f, SoundManager.Instance.BGMVolume);
        Arrive(next);
        Assert.False(SceneLoaded(Scene._Title));
        Assert.False(SceneLoaded(Scene._Opening));
    }

    [Fact]
    public void InterruptedBattleResumesAfterMessageCloses()
    {
        Saved(s => { Consented(s); s.IsBattling = true; });
        Title();
        // The message prefab as the game has it: its OK button under the text.
        GameObject message = EngineHost.CreatePrefab("MessageWindow", typeof(MessageWindow));
        Child<CustomButton>(message.transform, "OkButton");
        ((GameObject[])typeof(WindowManager).GetField("Prefabs", Flags).GetValue(WindowManager.Instance))[0] = message;
        Find<TitleController>().TitleButton();
        var window = WindowManager.Instance.GetComponentInChildren<MessageWindow>();
        Assert.True(Printed("MessageWindow(Clone)/text] バトル中断データがあるので再開します"));
        Assert.False(window.GetComponentInChildren<CustomButton>().AfterPressOff);
        EngineHost.RunFrames(60);
        Assert.False(SceneLoaded(Scene._Battle));
        UnityEngine.Object.Destroy(window.gameObject);
        RunUntil(() => SceneLoaded(Scene._Battle));
    }

    // ---- 11 name and face ----

    [Fact]
    public void NameAndFaceSaveWithConsentThenOpeningPlays()
    {
        Title();
        Find<TitleController>().TitleButton();
        Find<QuestionWindow>().Answer(true);
        var window = InputUserNameWindow.Instance;
        Assert.Equal("face_1", Field<Image>(window, "Face").sprite.name);   // the saved face preselected
        var rows = window.GetComponentsInChildren<SelectUserFaceElement>();
        rows[1].Submit(2);
        Assert.Equal("face_7", Field<Image>(window, "Face").sprite.name);
        Field<InputField>(window, "Input").text = "Hero";
        window.EndEdit = "Hero";
        window.SubmitUserName();
        SaveData save = Reloaded();
        Assert.Equal(("Hero", (short)7, true), (save.UserName, save.FaceId, save.IsTermsOfService));
        Arrive(Scene._Opening);                                             // OnComplete presses the title again
    }

    [Theory]
    [InlineData(false, 7)]
    [InlineData(true, 8)]
    public void FacesOfferedAreThoseReleased(bool stage2Cleared, int faces)
    {
        Saved(s => { if (stage2Cleared) s.ClearStage.Add(new ClearStageData(2, 0)); });
        Title();
        Find<TitleController>().TitleButton();
        Find<QuestionWindow>().Answer(true);
        var rows = InputUserNameWindow.Instance.GetComponentsInChildren<SelectUserFaceElement>();
        Assert.Equal(faces, rows.Sum(r => ((Button[])typeof(SelectUserFaceElement).GetField("Faces", Flags).GetValue(r)).Count(b => b.image.enabled)));
        Assert.Equal("face_" + faces, rows[1].GetComponentsInChildren<Image>().Last(i => i.enabled).sprite.name);
    }

    [Theory]
    [InlineData("", "<color=#ff0000>プレイヤー名を入力してください</color>")]
    [InlineData("NineChars", "")]
    [InlineData("Hero\U0001F600", "<color=#ff0000>入力できない文字が含まれています</color>")]
    [InlineData("<Hero>", "<color=#ff0000>入力できない文字が含まれています</color>")]
    [InlineData("＜Hero＞", "<color=#ff0000>入力できない文字が含まれています</color>")]
    public void EachNameCheckShowsItsMessage(string name, string error)
    {
        Title();
        InputUserNameWindow.Instance.EndEdit = "";                          // an earlier error line, replaced by the next check
        InputUserNameWindow.Instance.EndEdit = name;
        Assert.Equal("Name and face\n" + error, InputUserNameWindow.Instance.Message);
    }

    [Fact]
    public void RejectedNameSavesNothingAndReleasesPress()
    {
        Title();
        SelectableController.IsPress = true;
        InputUserNameWindow.Instance.SubmitUserName();
        Assert.True(Printed("/Message] Name and face\n<color=#ff0000>プレイヤー名を入力してください</color>"));
        Assert.False(SelectableController.IsPress);
        Assert.False(Reloaded().IsTermsOfService);
        Assert.False(SceneLoaded(Scene._Opening));
    }

    [Fact]
    public void RenameFromOptionsShowsSavedNameAndSavesNewOne()
    {
        Saved(s => { Consented(s); s.UserName = "Hero"; s.FaceId = 3; });
        Boot();
        SceneController.Instance.ChangeScene(Scene._Option);
        RunUntil(() => Output.Contains("[OptionController/_InputUserNameWindowController/Faces] (shown)"));   // faces loaded
        Find<OptionController>().Rename();
        Assert.Contains("[OptionController/_InputUserNameWindowController/Panel] (shown)", Output);
        var input = Field<InputField>(InputUserNameWindow.Instance, "Input");
        Assert.Equal("Hero", input.text);
        input.text = "Zed";
        InputUserNameWindow.Instance.SubmitUserName();
        SaveData save = Reloaded();
        Assert.Equal(("Zed", (short)3), (save.UserName, save.FaceId));
    }

    // ---- 12 opening ----

    [Fact]
    public void OpeningScrollsThenOpensMap()
    {
        Saved(s => s.IsTermsOfService = true);
        Title();
        Find<TitleController>().TitleButton();
        Assert.True(Reloaded().IsOpeningEnd);                                // saved before it plays
        Arrive(Scene._Opening);
        Assert.True(SoundManager.Instance.IsPlayBGM(BGM.op));
        var crawl = (RectTransform)Find<OpeningController>().transform.Find("Rect");
        EngineHost.RunFrames(40);                                             // past the 1 s delay
        float start = crawl.anchorMin.y;
        EngineHost.RunFrames(30);                                             // a third of 300/100 s
        Assert.Equal(1 / 3f, crawl.anchorMin.y - start, 2);
        Assert.Equal(1f - crawl.anchorMin.y, crawl.pivot.y, 3);
        RunUntil(() => crawl.anchorMax.y == 1f && crawl.pivot.y == 0f);
        Arrive(Scene._Map);
        Assert.False(SceneLoaded(Scene._Opening));
        Assert.False(SoundManager.Instance.IsPlayBGM(BGM.op));
    }

    [Fact]
    public void LongPressScrollsFourTimesFasterAndEndsAtNormalSpeed()
    {
        Saved(s => { s.IsTermsOfService = true; });
        Title();
        Find<TitleController>().TitleButton();
        Arrive(Scene._Opening);
        var opening = Find<OpeningController>();
        var crawl = (RectTransform)opening.transform.Find("Rect");
        opening.OnLongPressStart();
        EngineHost.RunFrames(10);                                             // the 1 s delay passes in a quarter
        float start = crawl.anchorMin.y;
        EngineHost.RunFrames(7);
        Assert.Equal(7 * 4 / 90f, crawl.anchorMin.y - start, 2);
        EngineHost.RunFrames(20);
        Assert.Equal(1f, crawl.anchorMin.y);
        Assert.Equal(1f, Time.timeScale);                                     // reset at the end though still held
    }

    // ---- 13 ending ----

    [Fact]
    public void EndingYesContinuesIntoHardCore()
    {
        Saved(s => { BeforeLastBoss(s); s.UserName = "Hero"; s.Ticket = 150; s.OpenStage[150] = 1; s.IsGotoEnding = true; });
        QuestionAfterEnding().Answer(true);
        Assert.Contains("[EndingController/ScrollText] Thanks Hero", Output);
        Arrive(Scene._Map);
        SaveData save = Reloaded();
        Assert.Equal(((byte)1, true, false, 150), (save.Difficulty, save.IsCanChangeDifficulty, save.IsGotoEnding, save.Ticket));
        Assert.Equal((byte)1, save.OldArchive[150]);
        Assert.Empty(save.OpenStage);
    }

    [Fact]
    public void EndingNoAsksRollbackAndYesReturnsBeforeLastBoss()
    {
        Saved(s => { BeforeLastBoss(s); s.Ticket = 150; s.IsGotoEnding = true; });
        MapController.LogStack.Enqueue("stale");
        QuestionAfterEnding().Answer(false);
        var rollback = WindowManager.Instance.GetComponentInChildren<QuestionWindow>();
        Assert.True(Printed("ラスボス戦の直前に戻りますか？\n<size=24>※ラスボス戦で獲得したアイテムと閃いた技は無効になります</size>"));
        rollback.Answer(false);                                               // stays on the ending
        EngineHost.RunFrames(60);
        Assert.Equal(150, Reloaded().Ticket);
        rollback.Answer(true);
        Arrive(Scene._Map);
        SaveData save = Reloaded();
        Assert.Equal((100, false), (save.Ticket, save.IsGotoEnding));
        Assert.Empty(MapController.LogStack);
        Assert.False(SceneLoaded(Scene._Ending));
    }

    // ---- 14 story ----

    [Fact]
    public void StoryPagesTypeOutThenOpenNextScene()
    {
        Saved(s => { Consented(s); s.UserName = "Hero"; s.FaceId = 3; });
        var story = Story(1, StoryController.StoryType.Before, Scene._Battle);
        Assert.Contains("[StoryController/Page]  1 / 2", Output);
        string typed = Shown(story, "_Text");
        Assert.True(typed.Length < 34 && "Slimes have taken the green field.".StartsWith(typed));
        Assert.Equal(("face_3", "face_1"), (Field<Image>(story, "LeftImage").sprite.name, Field<Image>(story, "RightImage").sprite.name));
        Assert.Equal(new[] { true, false, false }, Lit(story));
        story.Next();                                                          // while typing: the whole page at once
        Assert.Equal("Slimes have taken the green field.", Shown(story, "_Text"));
        story.Next();
        Assert.Contains("[StoryController/Page]  2 / 2", Output);
        Assert.Equal(new[] { false, false, true }, Lit(story));
        story.Next();
        Assert.Equal("Let us go, Hero!", Shown(story, "_Text"));
        story.Next();
        Arrive(Scene._Battle);
        Assert.False(SceneLoaded(Scene._Story));
    }

    [Theory]
    [InlineData(StoryController.StoryType.After, 1)]
    [InlineData(StoryController.StoryType.Both, 3)]
    public void StoryTypeChoosesScenarios(StoryController.StoryType type, int pages)
    {
        Saved(Consented);
        Story(1, type, Scene._Map);
        Assert.Contains($"[StoryController/Page]  1 / {pages}", Output);
    }

    [Fact]
    public void BackStaysOnFirstPageAndRetypesPreviousPage()
    {
        Saved(s => { Consented(s); s.UserName = "Hero"; });
        var story = Story(150, StoryController.StoryType.Before, Scene._Battle);
        var back = Field<Button>(story, "BackButton");
        Assert.Equal("castle", Field<Image>(story, "CenterImage").sprite.name);
        Assert.Equal(new[] { true, true, true }, Lit(story));                  // frame type Both
        story.Back();
        Assert.False(back.interactable);
        Assert.Contains("[StoryController/Page]  1 / 2", Output);
        story.Next(); story.Next(); story.Next();
        Assert.True(back.interactable);
        Assert.Equal("This is the last battle Hero.", Shown(story, "_Text"));
        Assert.Equal(new[] { false, true, false }, Lit(story));
        story.Back();
        Assert.False(back.interactable);
        Assert.Equal("T", Shown(story, "_Text"));
        Assert.Equal(2, Output.Count(l => l == "[StoryController/Page]  1 / 2"));
    }

    // ---- helpers ----

    const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

    void Title()
    {
        OpenTitle();
        RunUntil(() => InputUserNameWindow.Instance != null);
        EngineHost.RunFrames(10);
    }

    QuestionWindow QuestionAfterEnding()
    {
        Title();
        Find<TitleController>().TitleButton();
        Arrive(Scene._Ending);
        RunUntil(() => Output.Contains("[EndingController/Window] (shown)"));
        return Find<EndingController>().transform.Find("Window").GetComponent<QuestionWindow>();
    }

    StoryController Story(short stage, StoryController.StoryType type, Scene next)
    {
        Title();
        AppData.Instance.LoadStageDatas(new CancellationTokenSource()).Forget();   // the map loads them before a stage
        RunUntil(() => AppData.Instance.StageDatas.Count > 0);
        StoryController.OpenStory(stage, type, next);
        Arrive(Scene._Story);
        RunUntil(() => Output.Any(l => l.StartsWith("[StoryController/_Text]")));
        return Find<StoryController>();
    }

    string Shown(Component root, string text) => Output.Last(l => l.StartsWith("[" + EngineHost.PathOf(Field<Text>(root, text).transform) + "] "))
        .Substring(EngineHost.PathOf(Field<Text>(root, text).transform).Length + 3);

    static bool[] Lit(StoryController story) => Field<Image[]>(story, "Frames").Select(i => i.enabled).ToArray();

    static void Consented(SaveData s) => s.IsTermsOfService = s.IsOpeningEnd = true;

    // The state the last-boss stage entry leaves: the rollback point taken with 100 tickets.
    static void BeforeLastBoss(SaveData s) { Consented(s); s.Ticket = 100; s.SetRollBackData(); }

    static void Saved(Action<SaveData> set)
    {
        set(SaveData.Instance);
        SaveData.Instance.Save();
        SaveData.Instance.Dispose();
    }

    // Opening/ending: the crawl text (300 high) inside its scroll rect.
    static Transform Crawl(Type controller, string text)
    {
        Transform root = EngineHost.CreateSceneObject(controller.Name, controller).transform;
        ((RectTransform)root.Find("Rect")).sizeDelta = new Vector2(600, 300);
        root.Find("ScrollText").GetComponent<Text>().text = text;
        return root;
    }

    static void BuildTitle()
    {
        Transform title = EngineHost.CreateSceneObject(nameof(TitleController), typeof(TitleController)).transform;
        title.Find("TermsOfServiceWindow").gameObject.SetActive(false);
        Field<UnityEvent>(NameWindow(title), "OnComplete").AddListener(title.GetComponent<TitleController>().TitleButton);
    }

    // The name window as the scene holds it: InputUserNameWindow on the name controller, its panel (child 0, with the
    // message, face, input and submit) hidden until shown; face rows of four buttons under a vertical pager.
    static InputUserNameWindow NameWindow(Transform screen)
    {
        var names = screen.GetComponentInChildren<InputUserNameWindowController>(true);
        Transform panel = Child<RectTransform>(names.transform, "Panel");
        panel.SetSiblingIndex(0);
        panel.gameObject.SetActive(false);
        Transform box = names.transform.Find("Window");
        box.SetParent(panel, false);
        box.gameObject.SetActive(false);
        names.transform.Find("NowLoading").SetParent(panel, false);
        GameScenes.Set(names, "PageManager", Child<ScrollAutoPageVertical>(names.transform, "Faces"));
        names.DrawElements = 2;
        GameObject row = EngineHost.CreatePrefab("FaceRow", typeof(SelectUserFaceElement));
        GameScenes.Set(row.GetComponent<SelectUserFaceElement>(), "Faces", Enumerable.Range(0, 4).Select(i =>
        {
            var button = Child<Button>(row.transform, "Face" + i);
            button.image = button.gameObject.AddComponent<Image>();
            return button;
        }).ToArray());
        GameScenes.Set(names, "ElementPrefab", row);
        var window = names.gameObject.AddComponent<InputUserNameWindow>();
        GameScenes.Set(window, "text", Child<Text>(box, "Message"));
        GameScenes.Set(window, "Face", Child<Image>(box, "Face"));
        GameScenes.Set(window, "Input", Child<InputField>(box, "Input"));
        GameScenes.Set(window, "SubmitButton", Child<Button>(box, "Submit"));
        box.Find("Message").GetComponent<Text>().text = "Name and face";
        box.Find("Input").GetComponent<InputField>().characterLimit = 8;
        return window;
    }
}
