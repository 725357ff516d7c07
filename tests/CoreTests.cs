// Jobs 1-9: boot, persistent services, scene changes, windows and buttons, sound, save, master data, network time,
// tasks and the small utilities; also the singleton lifetime the jobs rest on and the data files through their loaders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Util;
using Util.Coroutines;
using Util.Integer;
using Util.Scenes;
using Util.Sounds;
using Util.Tasks;
using Util.UI;
using Util.UI.Buttons;
using Util.UI.Texts;
using Xunit;
using Scene = Util.Scenes.Scene;

/// <summary>
/// Each test drives the engine frame by frame through EngineHost, then checks the game's
/// singletons, loaded scenes and the lines gathered in Output. Several tests Dispose the singletons
/// they touched, so the next test starts from a fresh instance.
/// </summary>
public class CoreTests : GameTest
{
    [Fact]
    public void LogoLoadsDelayInitAndOneTapOpensTheTitleOnce()
    {
        // Build index 0 is loaded, and the frames run until the delay-init scene is in. By then
        // boot has fixed the frame rate at 30 and turned the Unity logger off.
        SceneManager.LoadScene(0);
        RunUntil(() => SceneLoaded(Scene._DelayInit));
        Assert.Equal(30, Application.targetFrameRate);
        Assert.False(Debug.unityLogger.logEnabled);
        var logo = Find<LogoController>();
        // The second tap comes before any frame has run. The version line must still appear
        // exactly once, so a second tap must not start a second title load.
        logo.ChangeScene();
        logo.ChangeScene();
        RunUntil(() => SceneLoaded(Scene._Title) && !SceneLoaded(Scene._Logo));
        Assert.Single(Output, line => line == "[TitleController/Version] Ver 1.0.0");
        Assert.Equal((int)Scene._Title, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void DelayInitWakesOneManagerAFrameAndTheyOutliveSceneLoads()
    {
        SceneManager.LoadScene((int)Scene._DelayInit);
        // After two frames only AppData exists. Seven more frames bring up all eight managers, so
        // they wake one after another rather than together.
        EngineHost.RunFrames(2);
        Assert.True(AppData.Instance != null && SoundManager.Instance == null);
        EngineHost.RunFrames(7);
        MonoBehaviour[] managers = { AppData.Instance, SoundManager.Instance, StaminaController.Instance, WindowManager.Instance,
            Util.Purchasing.UnityIAPManager.Instance, Talvera.Ad.CYVINIX.Movie.CYVINIXMovieManager.Instance,
            Talvera.Ad.CYVINIX.Banner.CYVINIXBannerManager.Instance, AndroidEscapeController.Instance };
        // The scene name "DontDestroyOnLoad" shows that each manager was moved out of the scene
        // that created it.
        Assert.All(managers, m => Assert.Equal("DontDestroyOnLoad", m.gameObject.scene.name));
        Assert.Equal(AppData.AuthenticationState.Success, AppData.Instance.Authentication);
        // A single load keeps them; loading their scene again destroys the duplicates.
        SceneController.Instance.ChangeScene(Scene._Title);
        RunUntil(() => SceneLoaded(Scene._Title) && !SceneLoaded(Scene._DelayInit));
        // The delay-init scene is loaded again, additively, next to the title. Its fresh copies
        // must remove themselves, while the first instances stay alive.
        SceneManager.LoadScene((int)Scene._DelayInit, LoadSceneMode.Additive);
        EngineHost.RunFrames(12);
        // Destroyed Unity objects compare equal to null only through Unity's == operator, not as
        // C# null. That is why the check uses == here rather than Assert.Null.
        Assert.All(Field<GameObject[]>(Find<DelayInitController>(), "Targets"), copy => Assert.True(copy == null));
        Assert.All(managers, m => Assert.True(m != null));
        Assert.Same(managers[0], AppData.Instance);
    }

    [Fact]
    public void QuitDisposesTheSessionSingletonsAndCancelsTheirTasks()
    {
        Boot();
        SceneController scenes = SceneController.Instance;
        SaveData save = SaveData.Instance;
        var cancel = new CancellationTokenSource();
        // A ten-second job is registered under key 77. The quit must cancel its token and leave
        // TaskDict empty.
        TaskController.Instance.TaskRun(77, cancel, () => UniTaskUtil.Delay(cancel, 10000));
        EngineHost.SendApplicationQuit();
        Assert.True(cancel.IsCancellationRequested);
        Assert.Empty(TaskController.Instance.TaskDict);
        // After the quit, Instance hands out a new object, which shows that the quit drops the
        // cached instance.
        Assert.NotSame(scenes, SceneController.Instance);
        Assert.NotSame(save, SaveData.Instance);
    }

    [Fact]
    public void FadeChangeFollowsTheScreensBehindTheLoadingOverlay()
    {
        OpenTitle();
        // The gauge is the stamina controller's first child. Its scale is zero while the opening
        // shows and one again on the map.
        Transform gauge = StaminaController.Instance.transform.GetChild(0);
        var button = EngineHost.CreateSceneObject("OpeningButton", typeof(SceneBehaviour)).GetComponent<SceneBehaviour>();
        GameScenes.Set(button, "Targets", new[] { Scene._Opening });
        OpeningController.GotoScene = Scene._Map; // as the title button sets it
        // FadeChange goes to Targets[0]; GotoScene decides where the opening leads afterwards.
        // OnClose is hooked only once the overlay exists, and before the arrival that closes it.
        button.FadeChange();
        RunUntil(() => NowLoadingWindow.Instance != null);
        bool closed = false;
        NowLoadingWindow.Instance.OnClose = () => closed = true;
        Arrive(Scene._Opening); // the opening's start fades the overlay out; its clip's event closes it
        Assert.True(closed && NowLoadingWindow.Instance == null && !SceneLoaded(Scene._Title));
        Assert.Equal(Vector3.zero, gauge.localScale);
        Assert.True(SoundManager.Instance.IsPlayBGM(BGM.op));
        Assert.Equal((int)Scene._Opening, SceneManager.GetActiveScene().buildIndex);
        // The opening's scroll ends by itself and fades to the map, stopping its BGM.
        RunUntil(() => SceneLoaded(Scene._Map) && !SceneLoaded(Scene._Opening));
        // BeforeScene records the scene that was left. The map therefore sees the opening as its
        // previous scene, not the title.
        Assert.Equal(Scene._Opening, SceneController.Instance.BeforeScene);
        Assert.False(SoundManager.Instance.IsPlayBGM(BGM.op));
        Assert.Equal(Vector3.one, gauge.localScale);
    }

    [Fact]
    public void GotoTitleDropsTheSaveAndFadeInOutActsBehindTheOverlay()
    {
        OpenTitle();
        var button = EngineHost.CreateSceneObject("OptionButton", typeof(SceneBehaviour)).GetComponent<SceneBehaviour>();
        GameScenes.Set(button, "Targets", new[] { Scene._Option });
        // A plain ChangeScene swaps the scenes with no loading overlay.
        button.ChangeScene();
        RunUntil(() => SceneLoaded(Scene._Option) && !SceneLoaded(Scene._Title));
        SoundManager.Instance.PlayBGM(BGM.Map1);
        SaveData save = SaveData.Instance;
        // GotoTitle routes through the NowLoading scene. It also replaces the SaveData instance
        // and stops the BGM that was started while on the option screen.
        SceneController.Instance.GotoTitle();
        RunUntil(() => SceneLoaded(Scene._NowLoading));
        Arrive(Scene._Title);
        Assert.False(SceneLoaded(Scene._Option));
        Assert.NotSame(save, SaveData.Instance);
        Assert.False(SoundManager.Instance.IsPlayBgm);
        Assert.Equal((int)Scene._Title, SceneManager.GetActiveScene().buildIndex);

        bool covered = false;
        // The press lock is set by hand here, so that clearing it can be seen as part of
        // FadeInOut.
        SelectableController.IsPress = true;
        // The callback records whether NowLoading is loaded at the moment it runs. covered becomes
        // true only if the action runs while the overlay is up. After that, the overlay must
        // unload by itself.
        SceneController.Instance.FadeInOut(() => covered = SceneLoaded(Scene._NowLoading));
        RunUntil(() => covered);
        Assert.False(SelectableController.IsPress);
        RunUntil(() => !SceneLoaded(Scene._NowLoading));
    }

    [Fact]
    public void WindowsShowTheirTextAndPassTheAnswerOn()
    {
        Boot();
        var message = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
        // Setting Message writes the text into the window's Text child. Output shows it with its
        // full hierarchy path under the WindowManager.
        message.Message = "Saved";
        Assert.Contains("[WindowManager/MessageWindow(Clone)/text] Saved", Output);
        Assert.True(WindowManager.Instance.IsDisplayWindow);
        bool closed = false;
        message.DestroyEvent = () => closed = true;
        // Unity defers Destroy to the end of the frame. The frame that follows lets DestroyEvent
        // fire and clears IsDisplayWindow.
        UnityEngine.Object.Destroy(message.gameObject);
        EngineHost.RunFrame();
        Assert.True(closed && !WindowManager.Instance.IsDisplayWindow);

        var question = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
        question.YesMessage = "OK";
        Assert.Contains("[WindowManager/QuestionWindow(Clone)/YesButton/Text] OK", Output);
        bool? answer = null;
        // Answer is called before OnPress is set. It must not throw, and answer stays null; only
        // the later Answer(false) reaches the handler.
        question.Answer(true);
        question.OnPress = flag => answer = flag;
        question.Answer(false);
        Assert.False(answer);
        var choice = WindowManager.Instance.CreateWindow(WindowManager.Window.StaminaHeal).GetComponent<ChoiceWindow>();
        int chosen = -1;
        choice.OnPress = index => chosen = index;
        // Choise passes its index straight to OnPress, so choosing 1 reports 1.
        choice.Choise(1);
        Assert.Equal(1, chosen);
    }

    [Fact]
    public void PressLockRefusesSecondTapsUntilReleased()
    {
        Boot();
        CustomButton first = Button("First"), second = Button("Second");
        int clicks = 0;
        second.onClick.AddListener(() => clicks++);
        // With AfterPressOff false, the first click leaves the shared press lock set. The next
        // pointer click on any button is then refused.
        first.AfterPressOff = false;
        first.OnPointerClick(Pointer);
        Assert.True(SelectableController.IsPress);
        second.OnPointerClick(Pointer);
        Assert.Equal(0, clicks);
        // Click() skips the lock check, so it counts even while the lock is held, and it does not
        // release the lock.
        second.Click();
        Assert.True(clicks == 1 && SelectableController.IsPress);
        SelectableController.IsPress = false;
        second.IsPlaySe = true;
        second.Se = SE._5_Conceive;
        // Click(true) adds a click but plays no sound, even though IsPlaySe and Se are set. The
        // real pointer click that follows plays the sound and releases the lock, bringing the
        // count to three.
        second.Click(true);
        Assert.False(SoundManager.Instance.IsPlaySE(SE._5_Conceive));
        second.OnPointerClick(Pointer);
        Assert.True(clicks == 3 && !SelectableController.IsPress && SoundManager.Instance.IsPlaySE(SE._5_Conceive));

        var toggle = new GameObject("Toggle").AddComponent<CustomToggle>();
        toggle.ChangeText = new GameObject("Label").AddComponent<UnityEngine.UI.Text>();
        toggle.OnMessage = "ON";
        toggle.OffMessage = "OFF";
        SelectableController.IsPress = true;
        // The toggle obeys the same shared lock: while it is held, a click leaves isOn false.
        toggle.OnPointerClick(Pointer);
        Assert.False(toggle.isOn);
        SelectableController.IsPress = false;
        toggle.OnPointerClick(Pointer);
        // One frame passes before the label shows the ON text and the lock is released.
        EngineHost.RunFrame();
        Assert.True(toggle.isOn && !SelectableController.IsPress);
        Assert.Equal("[Label] ON", Output.Last());
    }

    [Fact]
    public void LongPressStartsAndEndsWithoutClicking()
    {
        Boot();
        CustomButton button = Button("Hold");
        // With a 0.5 s threshold, 14 frames fall short and 16 frames reach it. onLongPressStart
        // therefore fires between those two counts.
        button.SwitchLongPressTime = 0.5f;
        string log = "";
        button.onClick.AddListener(() => log += "click ");
        button.onLongPressStart.AddListener(() => log += "start ");
        button.onLongPressEnd.AddListener(() => log += "end ");
        button.OnPointerEnter(Pointer);
        button.OnPointerDown(Pointer);
        EngineHost.RunFrames(14);
        Assert.Equal("", log);
        EngineHost.RunFrames(2);
        Assert.Equal("start ", log);
        button.OnPointerUp(Pointer);
        // A click that arrives after a long press has started does not fire onClick. The
        // pointer-up ends the long press instead.
        button.OnPointerClick(Pointer);
        EngineHost.RunFrame();
        Assert.Equal("start end ", log);
    }

    // Job 4: the back key presses the last shown window's escape button: the question's No, then the message's OK.
    [Fact]
    public void BackKeyAnswersNoThenClosesTheWindowUnder()
    {
        Boot();
        var message = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
        var question = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
        bool? answer = null;
        question.OnPress = yes => answer = yes;
        // Escape acts on the window shown last. After two frames the question has answered false
        // and closed, while the message under it is still open.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.RunFrames(2);
        Assert.Equal((false, true, false), (answer, Find<QuestionWindow>() == null, Find<MessageWindow>() == null));
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.RunFrames(2);
        Assert.Null(Find<MessageWindow>());
    }

    [Fact]
    public void SoundListsLoadAndTracksPlayPauseAndFade()
    {
        Boot();
        SoundManager sound = SoundManager.Instance;
        // The start lists load over several frames. Every BGM and SE enum value must be in them
        // once both flags are set.
        RunUntil(() => sound.IsCompleteLoadStartBGM && sound.IsCompleteLoadStartSE);
        Assert.All(Enum.GetValues<BGM>(), bgm => Assert.True(sound.IsContainsBGM(bgm)));
        Assert.All(Enum.GetValues<SE>(), se => Assert.True(sound.IsContainsSE(se)));
        sound.PlayBGM(BGM.Map1);
        // Only one BGM plays at a time: starting op replaces Map1.
        sound.PlayBGM(BGM.op);
        Assert.True(sound.IsPlayBGM(BGM.op) && !sound.IsPlayBGM(BGM.Map1));
        sound.PauseBGM();
        Assert.False(sound.IsPlayBgm);
        sound.ResumBGM();
        Assert.True(sound.IsPlayBGM(BGM.op));
        // A paused track survives a plain stop, but not one that includes paused tracks.
        sound.PauseBGM(BGM.op);
        // StopBGM with a track given leaves that track paused, so ResumBGM brings it back.
        sound.StopBGM(BGM.op);
        sound.ResumBGM();
        Assert.True(sound.IsPlayBGM(BGM.op));
        sound.PauseBGM(BGM.op);
        // StopBGM(true) also drops paused tracks, so after it nothing resumes.
        sound.StopBGM(true);
        sound.ResumBGM();
        Assert.False(sound.IsPlayBgm);

        // One-second clips: without restart a second play lets it run on, with restart it starts over.
        sound.PlaySE(SE._3_Hit);
        // Without restart, the second play of a one-second clip started 15 frames earlier lets it
        // keep running. After 16 more frames it has ended.
        EngineHost.RunFrames(15);
        sound.PlaySE(SE._3_Hit);
        sound.PlaySE(SE._4_Win);
        EngineHost.RunFrames(16);
        Assert.False(sound.IsPlaySE(SE._3_Hit));
        // With restart the clip starts over, so it is still playing 16 frames later.
        sound.PlaySE(SE._4_Win, restart: true);
        EngineHost.RunFrames(16);
        Assert.True(sound.IsPlaySE(SE._4_Win));

        var source = sound.GetComponent<AudioSource>();
        sound.ChangeBGMVolume(0.8f);
        sound.PlayBGM(BGM.boss1);
        // The fade runs for half a second. After 8 frames the source volume lies strictly between
        // silent and the 0.8 setting; after 18 frames the BGM has stopped.
        sound.FadeOutBGM(0.5f, BGM.boss1);
        EngineHost.RunFrames(8);
        Assert.InRange(source.volume, 0.01f, 0.79f);
        EngineHost.RunFrames(10);
        Assert.False(sound.IsPlayBgm);
        // Once the fade ends, the source volume goes back to BGMVolume, so the next track does not
        // start silent.
        Assert.Equal((0.8f, 0.8f), (sound.BGMVolume, source.volume));
    }

    [Fact]
    public void NewGameComesFromTheCsvAndSavesThroughTheEncryptedFile()
    {
        SaveData save = SaveData.Instance;
        // A fresh SaveData builds the new game from the data files. The party order differs from
        // the owned-ally order, so the two lists are kept apart.
        Assert.Equal(new[] { 13, 41, 55, 89, 97, 166 }, save.HaveAllys.Select(a => (int)a.Id));
        Assert.Equal(new[] { 13, 97, 166, 89, 55, 41 }, save.PartyMember.Select(a => (int)a.Id));
        Assert.Equal(new[] { 16, 47, 36, 26, 1, 2 }, save.HaveWeapon.Select(w => w.x));
        Assert.Equal(new[] { 2, 26, 26, 26, 26, 26 }, save.HaveArmor.Select(w => w.x));
        Assert.Equal((100, 100, 1), (save.Ticket, (int)save.Stamina, (int)save.SelectFormation));
        save.UserName = "Taro";
        save.OpenStage[5] = 2;
        save.HaveAllys[0].WeaponIndex = 3;
        // The saved file must not contain the user name in plain text. After Dispose, Instance
        // reads the file back into a new object with the same values.
        save.Save();
        string file = Util.Save.SaveDataUtil.SavePath;
        Assert.DoesNotContain("Taro", File.ReadAllText(file));
        save.Dispose();
        SaveData loaded = SaveData.Instance;
        Assert.NotSame(save, loaded);
        Assert.Equal(("Taro", (byte)2, 3), (loaded.UserName, loaded.OpenStage[5], loaded.HaveAllys[0].WeaponIndex));
        Assert.Equal(save.HaveWeapon, loaded.HaveWeapon);
        // Delete writes the new game at once; a corrupt file gives a new game and stays until the next save.
        loaded.Delete();
        // Delete writes the new game at once. After Dispose, the next instance therefore loads an
        // empty user name.
        loaded.Dispose();
        Assert.True(string.IsNullOrEmpty(SaveData.Instance.UserName));
        File.WriteAllText(file, "not a save");
        // The unreadable file gives a new game with six allies. Nothing is written until the next
        // save, so the garbage stays on disk.
        SaveData.Instance.Dispose();
        Assert.Equal(6, SaveData.Instance.HaveAllys.Count);
        Assert.Equal("not a save", File.ReadAllText(file));
        // This Dispose keeps the new game cached here from leaking into the next test.
        SaveData.Instance.Dispose();
    }

    [Fact]
    public void StaminaTimeSavedUnderOneLocaleLoadsUnderAnother()
    {
        var healed = new DateTime(2024, 1, 20, 10, 30, 0);
        // The time is saved under a locale with different date and number formats. It is then
        // reloaded under another locale and must come back as the same DateTime.
        InCulture("de-DE", () => { SaveData.Instance.LastStaminaHealTime = healed; SaveData.Instance.Save(); });
        InCulture("en-US", () => Assert.Equal(healed, Reloaded().LastStaminaHealTime));
        SaveData.Instance.Dispose();
    }

    [Fact]
    public void TimeKeyedSaveLoadsWhereFileTimesKeepWholeSeconds()
    {
        string path = Path.Combine(SaveFolder, "timed");
        // The true flag makes the save depend on the file's time. Trimming the write time to whole
        // seconds mimics file systems that drop fractions: for example, 12.345 s becomes 12.000 s.
        // Load must still recover the data.
        Util.Save.SaveDataUtil.Save("data", "password", true, path);
        DateTime written = File.GetLastWriteTime(path);
        File.SetLastWriteTime(path, written.AddTicks(-(written.Ticks % TimeSpan.TicksPerSecond)));
        Assert.Equal("data", Util.Save.SaveDataUtil.Load("password", true, path));
    }

    [Fact]
    public void EveryDataFileLoadsThroughTheGameLoaders()
    {
        Boot();
        AppData app = AppData.Instance;
        var cancel = new CancellationTokenSource();
        // The loaders are awaited one after another in a single Await, which runs frames until the
        // last one finishes.
        Await(async () =>
        {
            await app.LoadFormationDatas(cancel);
            await app.LoadEquipDatas(cancel);
            await app.LoadStageDatas(cancel);
            await app.LoadCombinationDatas(cancel);
            await app.LoadTipsDatas(cancel);
            await BattleValueController.Instance.Initialize(cancel);
        });
        Assert.Equal(new byte[] { 1, 2 }, app.FormationDatas.Keys);
        // Each formation's parameter rows carry that formation's own Id.
        Assert.All(app.FormationDatas.Values, f => Assert.All(f.Params, p => Assert.Equal(f.Id, p.Id)));
        Assert.Subset(app.WeaponDatas.Keys.ToHashSet(), new HashSet<int> { 1, 2, 16, 26, 36, 47 });
        Assert.Subset(app.ArmorDatas.Keys.ToHashSet(), new HashSet<int> { 2, 26 });
        Assert.NotEmpty(app.AccessoryDatas);
        Assert.Contains((short)150, app.StageDatas.Keys);
        Assert.All(app.CombinationDatas.Values, c => Assert.NotEmpty(c.TargetMembers));
        Assert.Equal(2, app.TipsDatas.Count);
        // Field reads the controller's private lists by name. Both must be filled by Initialize.
        foreach (string table in new[] { "ConceiveProbabilitys", "ConceiveSkills" })
            Assert.NotEmpty(Field<System.Collections.IList>(BattleValueController.Instance, table));
    }

    [Fact]
    public void DecimalsInDataReadTheSameOnACommaDecimalDevice()
    {
        Boot();
        // Under de-DE the decimal separator is a comma. The data's dotted decimals must still
        // parse to 0.5 and 0.3, not to other numbers.
        InCulture("de-DE", () => Await(() => AppData.Instance.LoadStageDatas(new CancellationTokenSource())));
        Assert.Equal(new[] { 0.5f, 0.3f }, AppData.Instance.StageDatas[1][0].ItemDrop);
        InCulture("de-DE", () => Await(() => AppData.Instance.LoadCombinationDatas(new CancellationTokenSource())));
        Assert.Equal(0.5f, AppData.Instance.CombinationDatas[2].Probability);
    }

    [Fact]
    public void CsvRowsKeepQuotedCommasQuotesAndLineBreaks()
    {
        // \r\n and \n both end a row, but a newline inside quotes stays in the row. The trailing
        // newline leaves an empty third row. Doubled quotes inside a quoted field come back as a
        // single quote.
        List<string> rows = CSVUtil.SplitRow("1,\"a,b\",\"say \"\"hi\"\"\"\r\n2,\"two\nlines\",x\n");
        Assert.Equal(new[] { "1", "a,b", "say \"hi\"" }, CSVUtil.SplitColumn(rows[0]));
        Assert.Equal(new[] { "2", "two\nlines", "x" }, CSVUtil.SplitColumn(rows[1]));
        Assert.Equal("", rows[2]);
        // With false, quotes are not honoured: the quoted field splits at its comma and keeps its
        // quote marks.
        Assert.Equal(new[] { "1", "\"a", "b\"" }, CSVUtil.SplitColumn(rows[0], false).Take(3));
        Assert.Equal(2, CSVUtil.SplitRow("a,\"b\nc\"", false).Count);
        // An unclosed quote keeps the rest of the row raw, quote included, with a comma after it.
        Assert.Equal(new[] { "a", "\"b,c," }, CSVUtil.SplitColumn("a,\"b,c"));
        // LoadCSVData gives the same rows and columns as splitting LoadCSV by hand.
        Assert.Equal(CSVUtil.LoadCSVData("CSV/TipsData"), CSVUtil.SplitRow(CSVUtil.LoadCSV("CSV/TipsData")).Select(r => CSVUtil.SplitColumn(r)));
    }

    [Fact]
    public void ResourcesLoadInAllSixFormsAndCsvAsyncAgrees()
    {
        string[] paths = { "CSV/TipsData", "CSV/Missing" };
        var keyed = new Dictionary<int, string> { { 1, paths[0] }, { 2, paths[1] } };
        // Drain steps each enumerator load one frame at a time. A missing path yields null in its
        // slot rather than failing the whole batch.
        Assert.Equal("TipsData", Drain(ResourcesUtil.LoadAsync<TextAsset>(paths[0])).name);
        Assert.Equal(new[] { "TipsData", null }, Drain(ResourcesUtil.LoadAsync<TextAsset>(paths)).Select(a => a?.name));
        Assert.Null(Drain(ResourcesUtil.LoadAsync<int, TextAsset>(keyed))[2]);
        string text = Drain(CSVUtil.LoadCSVAsync(paths[0]));
        Assert.Equal(CSVUtil.LoadCSV(paths[0]), text);
        // The async CSV text equals LoadCSV and has no trailing newline.
        Assert.False(text.EndsWith("\n"));
        var cancel = new CancellationTokenSource();
        TextAsset one = null;
        TextAsset[] many = null;
        Dictionary<int, TextAsset> byKey = null;
        string awaited = null;
        Await(async () =>
        {
            one = await ResourcesUtil.LoadAsync<TextAsset>(paths[0], cancel);
            // The array overload takes the token first, and the single-path overload takes it
            // last.
            many = await ResourcesUtil.LoadAsync<TextAsset>(cancel, paths);
            byKey = await ResourcesUtil.LoadAsync<int, TextAsset>(keyed, cancel);
            awaited = await CSVUtil.LoadCSVAsync(paths[0], cancel);
        });
        Assert.Equal((text, "TipsData", "TipsData", null), (awaited, one.name, many[0].name, many[1]));
        Assert.Equal("TipsData", byKey[1].name);
    }

    [Fact]
    public void NetworkTimeFailureLeavesNoOffset()
    {
        Boot();
        // The direct query below yields DateTime.MinValue here. The network time is then within a
        // second of the device clock, and no task is left registered.
        RunUntil(() => AppData.Instance.IsCompleteNtp);
        Assert.InRange((AppData.Instance.NetworkTime - DateTime.Now).TotalSeconds, -1, 1);
        Assert.Empty(TaskController.Instance.TaskDict);
        Assert.Equal(DateTime.MinValue, Drain(NtpUtil.GetTimeAsync()));
    }

    [Fact]
    public void TaskKeysAreRefusedWhileBusyAndFreedWhenTheJobEnds()
    {
        TaskController tasks = TaskController.Instance;
        var cancel = new CancellationTokenSource();
        bool done = false;
        // Key 1 is busy until its job ends. Registering it again throws a plain Exception.
        tasks.TaskRun(1, cancel, async () => { await UniTaskUtil.Delay(cancel, 100); done = true; });
        Assert.Throws<Exception>(() => tasks.TaskRun(1, new CancellationTokenSource(), () => UniTaskUtil.Delay(cancel, 0)));
        // The 100 ms delay finishes on the third frame, and its key is freed.
        Assert.Equal(3, FramesUntil(() => done));
        Assert.Empty(tasks.TaskDict);
        done = false;
        // A zero delay completes without a frame, so then() has already run when Run returns.
        _ = Run(() => UniTaskUtil.Delay(cancel, 0), () => done = true);
        Assert.True(done);

        var other = new CancellationTokenSource();
        // done is true at this point, and it would turn false only if the WaitUntil returned
        // normally. CancelTask cancels the job's token, and the job never reaches that line.
        tasks.TaskRun(2, other, async () => { await UniTaskUtil.WaitUntil(() => false, other); done = false; });
        tasks.CancelTask(2);
        EngineHost.RunFrames(2);
        Assert.True(other.IsCancellationRequested && done);
        Assert.Empty(tasks.TaskDict);
        // A source that is already cancelled is refused with an Exception.
        Assert.Throws<Exception>(() => tasks.TaskRun(3, other, () => UniTaskUtil.Delay(other, 0)));
        tasks.TaskRun(4, new CancellationTokenSource(), () => UniTaskUtil.Delay(cancel, 1000));
        tasks.TaskRun(5, new CancellationTokenSource(), () => UniTaskUtil.Delay(cancel, 1000));
        // CancelTask with no key cancels and removes every registered job.
        tasks.CancelTask();
        Assert.Empty(tasks.TaskDict);
        tasks.Dispose();
        Assert.NotSame(tasks, TaskController.Instance);
    }

    [Fact]
    public void TaskKeyFreesWhenItsJobThrowsAndStaysWithTheJobThatTookItOver()
    {
        TaskController tasks = TaskController.Instance;
        var cancel = new CancellationTokenSource();
        // A job that throws still frees its key within four frames.
        tasks.TaskRun(1, cancel, async () => { await UniTaskUtil.Delay(cancel, 100); throw new InvalidOperationException("load failed"); });
        EngineHost.RunFrames(4);
        Assert.Empty(tasks.TaskDict);

        // A cancelled job that still runs on, then the key taken again: its end leaves the new job registered.
        tasks.TaskRun(2, new CancellationTokenSource(), () => UniTaskUtil.Delay(cancel, 100));
        tasks.CancelTask(2);
        var next = new CancellationTokenSource();
        tasks.TaskRun(2, next, () => UniTaskUtil.Delay(next, 1000));
        EngineHost.RunFrames(4);
        // TaskDict maps each key to the token source of the job now holding it. The late end of
        // the old job must not remove next.
        Assert.Same(next, tasks.TaskDict[2]);
    }

    [Fact]
    public void CoroutineWaitsRunInOrderOnTheFrameLoop()
    {
        // CoroutineHost exists only to give StartCoroutine a MonoBehaviour.
        var host = new GameObject("Host").AddComponent<CoroutineHost>();
        string log = "";
        bool ready = false;
        host.StartCoroutine(CoroutineUtil.WaitInOrder(() => log += "done",
            CoroutineUtil.WaitForFrame(2, () => log += "frame "),
            CoroutineUtil.WaitForSeconds(0.5f, () => log += "seconds "),
            CoroutineUtil.WaitUntil(() => ready, () => log += "until ")));
        host.StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () => log += "end "));
        // A wait of zero frames runs its action inside StartCoroutine, before any frame.
        host.StartCoroutine(CoroutineUtil.WaitForFrame(0, () => log += "now "));
        Assert.Equal("now ", log);
        EngineHost.RunFrames(2);
        // The end-of-frame wait and the two-frame wait both finish within the first two frames, in
        // that order.
        Assert.Equal("now end frame ", log);
        // The half-second wait starts only after the frame wait. It has not ended after 16 frames
        // but has after 18.
        EngineHost.RunFrames(14);
        Assert.Equal("now end frame ", log);
        EngineHost.RunFrames(2);
        Assert.Equal("now end frame seconds ", log);
        ready = true;
        EngineHost.RunFrame();
        // done is added in the same frame as the last wait, once ready turns true.
        Assert.Equal("now end frame seconds until done", log);
        // WaitGeneric passes the load's elements through, so its last element is the loaded asset.
        Assert.Equal("TipsData", Drain(CoroutineUtil.WaitGeneric<TextAsset>(ResourcesUtil.LoadAsync<TextAsset>("CSV/TipsData"))).name);
    }

    [Fact]
    public void TimerCountsIntervalsAndSkipsPausedTime()
    {
        var start = new DateTime(2020, 1, 1);
        var timer = new Util.Timer(start, 100);
        // At 99 ms the 100 ms interval has not yet passed.
        Assert.False(timer.CheckElapd(start.AddMilliseconds(99)));
        // Each true check uses up one interval. At 350 ms that gives 100, 200 and 300, and the
        // fourth check is false.
        Assert.Equal(3, Enumerable.Range(0, 4).Count(_ => timer.CheckElapd(start.AddMilliseconds(350))));
        timer.Pause(start.AddMilliseconds(400));
        // While paused, checks report nothing and ResetCount returns 0.
        timer.Pause(start.AddMilliseconds(600));
        Assert.False(timer.CheckElapd(start.AddMilliseconds(1000)));
        Assert.Equal(0, timer.ResetCount(start.AddMilliseconds(1000)));
        timer.Restart(start.AddMilliseconds(900));
        // The pause counts from 400 to 900, which moves the last time from 300 to 800. 1050 then
        // holds two steps, ending at 1000 with Count 5. The numbers add up only if the second
        // Pause kept the first pause's start.
        Assert.Equal(2, timer.ResetCount(start.AddMilliseconds(1050)));
        Assert.Equal((5, start.AddMilliseconds(1000)), (timer.Count, timer.LastTime));
        timer.ChangeElap(500);
        // After ChangeElap(500), the 500 ms from 1000 to 1500 make one step.
        Assert.True(timer.CheckElapd(start.AddMilliseconds(1500)));
    }

    [Fact]
    public void SmallUtilitiesGiveTheirWorkedValues()
    {
        SaveData save = SaveData.Instance;
        save.Ticket = int.MaxValue - 5;
        // Near the maximum, adding 10 adds only 5 and returns the amount actually added. Taking 20
        // away returns -20.
        Assert.Equal((5, -20), (save.GetTicket(10), save.GetTicket(-20)));
        save.Dispose();
        // The byte sum of 260 is held at 255.
        Assert.Equal((byte)255, ((byte)250).AddSafety((byte)10));
        // The two-argument form takes a lower bound: 10 + 5 = 15 is raised to 30, and -90 - 20 =
        // -110 is raised to -100.
        Assert.Equal((byte)30, ((byte)10).AddSafety((byte)5, (byte)30));
        Assert.Equal((short)-100, ((short)-90).AddSafety((short)-20, (short)-100));
        // Adding int.MinValue to -5 would overflow, so the result stays at int.MinValue.
        Assert.Equal(int.MinValue, (-5).AddSafety(int.MinValue));
        // With bounds 0 and 10, -5 + 20 = 15 becomes 10. With lower bound 5, 10 - 20 = -10 becomes
        // 5.
        Assert.Equal((10, 5), ((-5).AddSafety(20, 0, 10), 10.AddSafety(-20, 5)));
        Assert.Equal((1L, 10L, 5L), (16777216L.AddSafety(1L) - 16777216L, (-5L).AddSafety(20L, 0L, 10L), 10L.AddSafety(-20L, 5L)));
        Assert.Equal(100f, 90f.AddSafety(20f, 0f, 100f));

        // Abs on (3, -2) gives the sum of the absolute values, 5. Min and Max pick the smallest
        // and largest component.
        Assert.Equal((5, 2, 7), (new Vector2Int(3, -2).Abs(), new Vector3Int(5, 2, 7).Min(), new Vector3Int(7, 2, 5).Max()));
        Assert.Equal(new Vector2Int(8, 15), VectorUtil.Multiplied(new Vector2Int(2, 3), new Vector2Int(4, 5)));
        // Only one trailing line break is removed, whether it is \n or \r\n.
        Assert.Equal(("a\n", "a"), ("a\n\n".RemoveLastLineFeed(), "a\r\n".RemoveLastLineFeed()));
        // Numbers are padded to the given width with zeros in a fully transparent colour. A number
        // already that wide, or a negative one, is returned as plain text.
        Assert.Equal(("<color=#00000000>00</color>7", "<color=#00000000>0</color>0", "1000", "-5"),
            (CustomText.RichBlankFill(7, 3), CustomText.RichBlankFill(0, 2), CustomText.RichBlankFill(1000, 4), CustomText.RichBlankFill(-5, 3)));
        var label = new GameObject("Label").AddComponent<CustomText>();
        // Text longer than MaxChara is refused with an ArgumentException.
        Assert.Throws<ArgumentException>(() => label.text = new string('a', CustomText.MaxChara + 1));
    }

    // ---- helpers ----

    static PointerEventData Pointer => new PointerEventData(null);

    // A CustomButton as a scene holds it.
    static CustomButton Button(string name)
    {
        // The component is added while the object is inactive, which holds back its Awake and
        // OnEnable until SetActive(true). The frame after that lets Start run.
        var go = new GameObject(name);
        go.SetActive(false);
        var button = go.AddComponent<CustomButton>();
        go.SetActive(true);
        EngineHost.RunFrame();
        SelectableController.IsPress = false; // a static other tests may leave set
        return button;
    }

    /// <summary>
    /// then runs only after work completes. If work throws, then is skipped.
    /// </summary>
    static async UniTask Run(Func<UniTask> work, Action then)
    {
        await work();
        then();
    }

    // Runs the frames until the awaited work is over, as the frame loop runs the game's tasks.
    static void Await(Func<UniTask> work)
    {
        // The work's error is caught so that done is still set. Without that, RunUntil would wait
        // for a flag that never turns true; the error is thrown again after the loop.
        Exception error = null;
        bool done = false;
        _ = Run(async () => { try { await work(); } catch (Exception e) { error = e; } }, () => done = true);
        RunUntil(() => done);
        if (error != null) throw error;
    }

    // Runs the work with the device set to that locale, then sets the test's own back.
    static void InCulture(string name, Action work)
    {
        var own = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(name);
        try { work(); }
        finally { System.Globalization.CultureInfo.CurrentCulture = own; }
    }

    /// <summary>
    /// Returns how many frames ran before the condition held, so 0 if it holds at once.
    /// </summary>
    static int FramesUntil(Func<bool> condition)
    {
        int frames = 0;
        for (; !condition(); frames++) EngineHost.RunFrame();
        return frames;
    }

    // An enumerator load, stepped once a frame; its last element is the result.
    static T Drain<T>(IEnumerator<T> load)
    {
        // An empty enumerator gives default. A frame runs after every element, the last one
        // included.
        T last = default;
        while (load.MoveNext()) { last = load.Current; EngineHost.RunFrame(); }
        return last;
    }
}

/// <summary>
/// Has no members of its own; it is only a component to run coroutines on.
/// </summary>
public class CoroutineHost : MonoBehaviour { }
