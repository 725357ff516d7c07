// Jobs 10-14: title routing, name and face, opening, ending, story.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Util.Scenes;
using Util.Sounds;
using Util.UI;
using Xunit;

/// <summary>
/// Each test seeds save data through Saved and opens the title. It then presses buttons by
/// hierarchy path, runs EngineHost frames and asserts on the printed Output lines, the loaded
/// scenes and the save data returned by Reloaded.
/// </summary>
public class TitleStoryTests : GameTest
{
    /// <summary>
    /// The text must match the message window's printed line exactly, including its newline, so it
    /// is built from the same AppName constant.
    /// </summary>
    static readonly string Declined = ConstValue.AppName + "をプレイするには\n｢利用規約｣の同意が必要です";
    /// <summary>
    /// The Output line printed when the title's name panel is shown; finding it or not tells
    /// whether name entry opened.
    /// </summary>
    const string Panel = "[TitleController/_InputUserNameWindowController/Panel] (shown)";
    /// <summary>
    /// A hierarchy path shared by the title and options scenes; it is prefixed with
    /// TitleController/ or OptionController/ to reach the same Submit button in each.
    /// </summary>
    const string NameBox = "_InputUserNameWindowController/Panel/Window/";

    // ---- 10 title ----

    [Fact]
    public void DecliningTermsShowsWhyAndKeepsTitle()
    {
        Title();
        Press("TitleController/_Button");
        Press("TitleController/TermsOfServiceWindow/NoButton");
        // Frames run so the message window can open before its printed text is checked.
        EngineHost.RunFrames(30);
        Assert.True(Printed("[WindowManager/MessageWindow(Clone)/text] " + Declined));
        // The name panel must stay hidden, because declining ends the flow before name entry.
        Assert.DoesNotContain(Panel, Output);
        // Consent stays false in the save, and the title scene is still loaded.
        Assert.False(SaveData.Instance.IsTermsOfService);
        Assert.True(SceneLoaded(Scene._Title));
    }

    /// <summary>
    /// Runs once per save flag: without IsGotoEnding the title leads to the map, and with it to the
    /// ending. Consented marks the opening done, so neither case passes through it.
    /// </summary>
    [Theory]
    [InlineData(false, Scene._Map)]
    [InlineData(true, Scene._Ending)]
    public void ConsentedTitleOpensMapOrEnding(bool ending, Scene next)
    {
        // BGMVolue is the field's own spelling. Its 0.25 is found on SoundManager once the title
        // press returns.
        Saved(s => { Consented(s); s.IsGotoEnding = ending; s.BGMVolue = 0.25f; });
        Title();
        Press("TitleController/_Button");
        Assert.Equal(0.25f, SoundManager.Instance.BGMVolume);
        // Waits for the target scene and for the title to unload, so the opening check sees the
        // settled state.
        RunUntil(() => SceneLoaded(next) && !SceneLoaded(Scene._Title));
        Assert.False(SceneLoaded(Scene._Opening));
    }

    [Fact]
    public void InterruptedBattleResumesAfterMessageCloses()
    {
        // IsBattling marks a saved battle in progress. The title announces it and then waits on
        // the message before loading the battle.
        Saved(s => { Consented(s); s.IsBattling = true; });
        Title();
        Press("TitleController/_Button");
        Assert.True(Printed("MessageWindow(Clone)/text] バトル中断データがあるので再開します"));
        // Sixty frames pass without OK and the battle has still not loaded, so the load waits on
        // the message rather than on time.
        EngineHost.RunFrames(60);
        Assert.False(SceneLoaded(Scene._Battle));
        Press("WindowManager/MessageWindow(Clone)/OKButton");
        RunUntil(() => SceneLoaded(Scene._Battle));
    }

    // ---- 11 name and face ----

    [Fact]
    public void TermsYesThenNameAndFaceSaveWithConsentAndOpeningPlays()
    {
        Title();
        Press("TitleController/_Button");
        // Terms come first; the name panel opens only after YesButton.
        Assert.Contains("[TitleController/TermsOfServiceWindow] (shown)", Output);
        Assert.DoesNotContain(Panel, Output);
        Press("TitleController/TermsOfServiceWindow/YesButton");
        Assert.Contains(Panel, Output);
        var window = InputUserNameWindow.Instance;
        // The save here is a fresh one, so this is the default FaceId.
        Assert.Equal("face_1", Field<Image>(window, "Face").sprite.name);   // the saved face preselected
        // Pressing Face2 under Row1 swaps the preview to face_7, and that id is what the save
        // later holds.
        Press("TitleController/_InputUserNameWindowController/Faces/Row1/Face2");
        Assert.Equal("face_7", Field<Image>(window, "Face").sprite.name);
        // Text is set directly on the field, standing in for typing; Submit reads it from there.
        Field<InputField>(window, "Input").text = "Hero";
        Press("TitleController/" + NameBox + "Submit");
        SaveData save = Reloaded();
        // FaceId is a short in SaveData, hence the cast; consent is stored together with the name.
        Assert.Equal(("Hero", (short)7, true), (save.UserName, save.FaceId, save.IsTermsOfService));
        Arrive(Scene._Opening);                                             // OnComplete presses the title again
    }

    /// <summary>
    /// Counts the face buttons whose images are enabled: 7 when stage 2 is not cleared, 8 when it
    /// is.
    /// </summary>
    [Theory]
    [InlineData(false, 7)]
    [InlineData(true, 8)]
    public void FacesOfferedAreThoseReleased(bool stage2Cleared, int faces)
    {
        // A ClearStageData for stage 2 marks it cleared.
        Saved(s => { if (stage2Cleared) s.ClearStage.Add(new ClearStageData(2, 0)); });
        Title();
        Press("TitleController/_Button");
        Answer(true);
        var rows = InputUserNameWindow.Instance.GetComponentsInChildren<SelectUserFaceElement>();
        // Sums over every row, since released faces span more than one row.
        Assert.Equal(faces, rows.Sum(r => Field<Button[]>(r, "Faces").Count(b => b.image.enabled)));
        // The last enabled Image in the second row carries the highest released face: face_7 or
        // face_8.
        Assert.Equal("face_" + faces, rows[1].GetComponentsInChildren<Image>().Last(i => i.enabled).sprite.name);
    }

    /// <summary>
    /// One case per check. An empty name gets its message. The nine-letter name leaves the error
    /// line empty, yet like the others saves nothing. A name with angle brackets gets the
    /// bad-character message.
    /// </summary>
    [Theory]
    [InlineData("", "<color=#ff0000>プレイヤー名を入力してください</color>")]
    [InlineData("NineChars", "")]
    [InlineData("<Hero>", "<color=#ff0000>入力できない文字が含まれています</color>")]
    public void EachRejectedNameShowsItsMessageAndSavesNothing(string name, string error)
    {
        Title();
        var window = InputUserNameWindow.Instance;
        window.EndEdit = "";                                                // an earlier error line, replaced by the next check
        // The field's text as submitted; written behind the field's setter, which cuts typed text at the limit of 8.
        typeof(InputField).GetField("m_Text", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Field<InputField>(window, "Input"), name);
        // IsPress is set as a button press leaves it; the assert below shows each rejection clears
        // it.
        SelectableController.IsPress = true;
        // SubmitUserName is called directly, so the validation runs without a button press.
        window.SubmitUserName();
        // Message is the window's title line, a newline and then the error line.
        Assert.Equal("Name and face\n" + error, window.Message);
        Assert.False(SelectableController.IsPress);
        // Consent is still false on disk, so no rejected submit saved anything.
        Assert.False(Reloaded().IsTermsOfService);
    }

    [Fact]
    public void RenameFromOptionsShowsSavedNameAndSavesNewOne()
    {
        Saved(s => { Consented(s); s.UserName = "Hero"; s.FaceId = 3; });
        // Boot starts the app without going through the title.
        Boot();
        SceneController.Instance.FadeChangeScene(Scene._Option);
        Arrive(Scene._Option);
        var names = Find<InputUserNameWindowController>();
        RunUntil(() => Field<GameObject>(names, "Window").activeSelf);      // faces loaded
        // Rename opens the same name window, here under OptionController.
        Find<OptionController>().Rename();
        Assert.Contains("[OptionController/_InputUserNameWindowController/Panel] (shown)", Output);
        var input = Field<InputField>(InputUserNameWindow.Instance, "Input");
        // The field is filled from the saved UserName.
        Assert.Equal("Hero", input.text);
        input.text = "Zed";
        Press("OptionController/" + NameBox + "Submit");
        SaveData save = Reloaded();
        // FaceId stays 3: renaming keeps the saved face.
        Assert.Equal(("Zed", (short)3), (save.UserName, save.FaceId));
        // Submitting closes the name panel.
        Assert.False(names.transform.Find("Panel").gameObject.activeSelf);
    }

    // ---- 12 opening ----

    [Fact]
    public void OpeningScrollsThenOpensMap()
    {
        // Only consent is set and IsOpeningEnd stays false, so the title routes to the opening.
        Saved(s => s.IsTermsOfService = true);
        Title();
        Press("TitleController/_Button");
        Assert.True(Reloaded().IsOpeningEnd);                                // saved before it plays
        Arrive(Scene._Opening);
        Assert.True(SoundManager.Instance.IsPlayBGM(BGM.op));
        // The crawl is the child named Rect, whose anchors move as it scrolls.
        var crawl = (RectTransform)Find<OpeningController>().transform.Find("Rect");
        EngineHost.RunFrames(40);                                             // past the 1 s delay
        float start = crawl.anchorMin.y;
        EngineHost.RunFrames(30);                                             // a third of 300/100 s
        // anchorMin.y gains 1/3 in those thirty frames, to two decimals, so a full pass of 1.0
        // takes three times as long.
        Assert.Equal(1 / 3f, crawl.anchorMin.y - start, 2);
        // pivot.y tracks 1 minus anchorMin.y throughout the scroll.
        Assert.Equal(1f - crawl.anchorMin.y, crawl.pivot.y, 3);
        // The crawl's end state is anchorMax.y at 1 and pivot.y at 0.
        RunUntil(() => crawl.anchorMax.y == 1f && crawl.pivot.y == 0f);
        RunUntil(() => SceneLoaded(Scene._Map) && !SceneLoaded(Scene._Opening));
        // The opening BGM has stopped once the map replaces the opening.
        Assert.False(SoundManager.Instance.IsPlayBGM(BGM.op));
    }

    [Fact]
    public void LongPressScrollsFourTimesFasterAndEndsAtNormalSpeed()
    {
        Saved(s => { s.IsTermsOfService = true; });
        Title();
        Press("TitleController/_Button");
        Arrive(Scene._Opening);
        var opening = Find<OpeningController>();
        var crawl = (RectTransform)opening.transform.Find("Rect");
        Down(opening.transform.Find("LongPress"), 10);                        // held on the crawl: the 1 s delay passes in a quarter
        float start = crawl.anchorMin.y;
        EngineHost.RunFrames(7);
        // Seven frames at four times speed give 28/90, about 0.31, of the crawl, which means 90
        // frames for a full pass at normal speed.
        Assert.Equal(7 * 4 / 90f, crawl.anchorMin.y - start, 2);
        EngineHost.RunFrames(20);
        // 27 frames at four times speed give 108 frames of progress, past the 90 needed, so
        // anchorMin.y rests at exactly 1.
        Assert.Equal(1f, crawl.anchorMin.y);
        Assert.Equal(1f, Time.timeScale);                                     // reset at the end though still held
    }

    // ---- 13 ending ----

    [Fact]
    public void EndingYesContinuesIntoHardCore()
    {
        // BeforeLastBoss stores the rollback point with 100 tickets, and Ticket is then raised to
        // 150. OpenStage[150] lets the test see where open stages go.
        Saved(s => { BeforeLastBoss(s); s.UserName = "Hero"; s.Ticket = 150; s.OpenStage[150] = 1; s.IsGotoEnding = true; });
        QuestionAfterEnding();
        Press("EndingController/Window/YesButton");
        // The thank-you scroll uses the saved UserName.
        Assert.Contains("[EndingController/ScrollText] Thanks Hero", Output);
        RunUntil(() => SceneLoaded(Scene._Map) && !SceneLoaded(Scene._Ending));
        SaveData save = Reloaded();
        // Difficulty becomes 1, changing difficulty is unlocked, the ending flag clears and
        // tickets stay at 150.
        Assert.Equal(((byte)1, true, false, 150), (save.Difficulty, save.IsCanChangeDifficulty, save.IsGotoEnding, save.Ticket));
        // The open stage's value moves to OldArchive under the same key, and OpenStage is emptied.
        Assert.Equal((byte)1, save.OldArchive[150]);
        Assert.Empty(save.OpenStage);
    }

    [Fact]
    public void EndingNoAsksRollbackAndYesReturnsBeforeLastBoss()
    {
        Saved(s => { BeforeLastBoss(s); s.Ticket = 150; s.IsGotoEnding = true; });
        // A stale entry in the static LogStack must be gone after the rollback.
        MapController.LogStack.Enqueue("stale");
        QuestionAfterEnding();
        Press("EndingController/Window/NoButton");
        Assert.True(Printed("ラスボス戦の直前に戻りますか？\n<size=24>※ラスボス戦で獲得したアイテムと閃いた技は無効になります</size>"));
        Press("WindowManager/QuestionWindow(Clone)/NoButton");                // stays on the ending
        // Sixty frames later the saved tickets are still 150, so refusing the rollback changes
        // nothing.
        EngineHost.RunFrames(60);
        Assert.Equal(150, Reloaded().Ticket);
        Press("EndingController/Window/NoButton");
        Press("WindowManager/QuestionWindow(Clone)/YesButton");
        RunUntil(() => SceneLoaded(Scene._Map) && !SceneLoaded(Scene._Ending));
        SaveData save = Reloaded();
        // Tickets fall back to the 100 held by the rollback point, and the ending flag clears.
        Assert.Equal((100, false), (save.Ticket, save.IsGotoEnding));
        Assert.Empty(MapController.LogStack);
    }

    // ---- 14 story ----

    [Fact]
    public void StoryPagesTypeOutThenOpenNextScene()
    {
        Saved(s => { Consented(s); s.UserName = "Hero"; s.FaceId = 3; });
        // Stage 1 with Before gives two pages, ending in the battle scene.
        var story = Story(1, StoryController.StoryType.Before, Scene._Battle);
        // The page line reads current page / total pages.
        Assert.Contains("[StoryController/Page]  1 / 2", Output);
        string typed = Shown(story);
        Thread.Sleep(200);                                                     // the typewriter runs on the clock: a letter each 30 ms, one a frame
        EngineHost.RunFrames(3);
        // After 200 ms several letters are due, yet three frames add exactly three, one per frame.
        Assert.Equal(typed.Length + 3, Shown(story).Length);
        // The partly typed text is a prefix of the full first line.
        Assert.StartsWith(Shown(story), "Slimes have taken the green field.");
        // The left image shows the saved FaceId 3, and the right one shows face_1.
        Assert.Equal(("face_3", "face_1"), (Field<Image>(story, "LeftImage").sprite.name, Field<Image>(story, "RightImage").sprite.name));
        // Only the first frame is lit on page 1.
        Assert.Equal(new[] { true, false, false }, Lit(story));
        Press("StoryController/NextButton");                                   // while typing: the whole page at once
        Assert.Equal("Slimes have taken the green field.", Shown(story));
        Press("StoryController/NextButton");
        Assert.Contains("[StoryController/Page]  2 / 2", Output);
        Assert.Equal(new[] { false, false, true }, Lit(story));
        Press("StoryController/NextButton");
        // The saved UserName appears in the page text.
        Assert.Equal("Let us go, Hero!", Shown(story));
        Press("StoryController/NextButton");
        RunUntil(() => SceneLoaded(Scene._Battle) && !SceneLoaded(Scene._Story));
    }

    /// <summary>
    /// Stage 1 with After gives one page and with Both three. Before gave two, so Both joins Before
    /// and After: 2 + 1 = 3.
    /// </summary>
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
        // Stage 150 shows the castle image in the centre.
        Assert.Equal("castle", Field<Image>(story, "CenterImage").sprite.name);
        Assert.Equal(new[] { true, true, true }, Lit(story));                  // frame type Both
        // Back on the first page leaves it there, with Back no longer interactable.
        Press("StoryController/BackButton");
        Assert.False(back.interactable);
        Assert.Contains("[StoryController/Page]  1 / 2", Output);
        // Three Next presses finish typing page 1, turn to page 2, then finish page 2.
        for (int i = 0; i < 3; i++) Press("StoryController/NextButton");
        Assert.True(back.interactable);
        Assert.Equal("This is the last battle Hero.", Shown(story));
        Assert.Equal(new[] { false, true, false }, Lit(story));
        // Back from page 2 restarts page 1's typing, so only T shows and the page line is printed
        // a second time.
        Press("StoryController/BackButton");
        Assert.False(back.interactable);
        Assert.Equal("T", Shown(story));
        Assert.Equal(2, Output.Count(l => l == "[StoryController/Page]  1 / 2"));
    }

    [Fact]
    public void BackAfterTheLastPageIsIgnoredAsTheNextSceneOpens()
    {
        Saved(Consented);
        Story(1, StoryController.StoryType.Before, Scene._Map);
        for (int i = 0; i < 4; i++) Press("StoryController/NextButton");       // both pages typed out and turned: the fade begins
        // Logging is turned on so any exception from the late Back press reaches Output.
        Debug.unityLogger.logEnabled = true;
        Press("StoryController/BackButton");
        Assert.DoesNotContain(Output, l => l.StartsWith("Exception"));
        RunUntil(() => SceneLoaded(Scene._Map) && !SceneLoaded(Scene._Story));
    }

    // ---- helpers ----

    void Title()
    {
        OpenTitle();
        // The name window's singleton existing marks the title as ready; ten more frames let it
        // settle.
        RunUntil(() => InputUserNameWindow.Instance != null);
        EngineHost.RunFrames(10);
    }

    void QuestionAfterEnding()
    {
        Title();
        Press("TitleController/_Button");
        // IsGotoEnding in the save sends the title press to the ending, where the question window
        // waits.
        Arrive(Scene._Ending);
        RunUntil(() => Output.Contains("[EndingController/Window] (shown)"));
    }

    StoryController Story(short stage, StoryController.StoryType type, Scene next)
    {
        Title();
        AppData.Instance.LoadStageDatas(new CancellationTokenSource()).Forget();   // the map loads them before a stage
        RunUntil(() => AppData.Instance.StageDatas.Count > 0);
        // OpenStory takes the stage id, the scenario type and the scene to open after the last
        // page.
        StoryController.OpenStory(stage, type, next);
        Arrive(Scene._Story);
        // Waits for the first printed text line so callers can read Shown at once.
        RunUntil(() => Output.Any(l => l.StartsWith("[StoryController/_Text]")));
        return Find<StoryController>();
    }

    // The story text last shown.
    string Shown(StoryController story)
    {
        // Output lines read as the bracketed hierarchy path of a Text, then its text. The _Text
        // path picks the story lines, and the last of them is what is on screen.
        string path = "[" + EngineHost.PathOf(Field<Text>(story, "_Text").transform) + "] ";
        return Output.Last(l => l.StartsWith(path)).Substring(path.Length);
    }

    /// <summary>
    /// The enabled state of each frame image, in array order.
    /// </summary>
    static bool[] Lit(StoryController story) => Field<Image[]>(story, "Frames").Select(i => i.enabled).ToArray();

    /// <summary>
    /// A chained assignment sets both flags true, so the title skips both the terms and the
    /// opening.
    /// </summary>
    static void Consented(SaveData s) => s.IsTermsOfService = s.IsOpeningEnd = true;

    // The state the last-boss stage entry leaves: the rollback point taken with 100 tickets.
    static void BeforeLastBoss(SaveData s) { Consented(s); s.Ticket = 100; s.SetRollBackData(); }

    /// <summary>
    /// Seeds the save: the edit is applied to SaveData.Instance, saved, and the instance disposed
    /// before the test opens any scene.
    /// </summary>
    static void Saved(Action<SaveData> set)
    {
        set(SaveData.Instance);
        SaveData.Instance.Save();
        SaveData.Instance.Dispose();
    }
}
