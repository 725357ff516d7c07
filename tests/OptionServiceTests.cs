// Jobs 46-51 and 53-58: options, difficulty, data delete and takeover, ads, purchases, sign-in, links, notifications, screenshots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GooglePlayGames;
using Sanukin39;
using Talvera.Ad.CYVINIX.Banner;
using Talvera.Ad.CYVINIX.Movie;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Util;
using Util.Coroutines;
using Util.Purchasing;
using Util.Scenes;
using Util.Screens;
using Util.Sounds;
using Util.UI;
using Xunit;

public class OptionServiceTests : GameTest
{
    // ---- 46 options ----

    [Fact]
    public void OptionsShowTheSaveAndSaveChangesASecondLater()
    {
        // The save is edited before the options open, because the controller reads these values
        // only when it opens.
        OpenTitle();
        SaveData.Instance.IsWaveWait = false;
        SaveData.Instance.Difficulty = 1;
        SaveData.Instance.StageClearMovieCount = 0;
        SaveData.Instance.NewTips.Add(101);
        var option = OpenOption();
        // Each pair is an on/off toggle array: index 0 is "on" and index 1 is "off". Here
        // notifications are on and wave wait is off.
        Assert.Equal(new[] { true, false }, IsOn(option, "Notification"));
        Assert.Equal(new[] { false, true }, IsOn(option, "WaveWait"));
        // The icon index is the difficulty, so difficulty 1 lights the second icon. A movie count
        // of 0 hides the penalty button, and a pending tip lights its marker.
        Assert.Equal(new[] { false, true }, Icons(option));
        Assert.Equal((false, true), (option.transform.Find("MovieOffWithPenalty").gameObject.activeSelf, option.transform.Find("NewTips").GetComponent<Image>().enabled));
        // The volumes apply to the sound manager at once, but they reach the file only after the
        // save delay.
        option.BGMVolume = 0.25f;
        option.SEVolume = 0.5f;
        Press("OptionController/ConfirmGathasNo");
        Assert.Equal(new[] { false, true }, IsOn(option, "ConfirmGathas"));
        Assert.Equal((0.25f, 0.5f), (SoundManager.Instance.GetComponent<AudioSource>().volume, SoundManager.Instance.SEVolume));
        // 25 frames after the last change the file still holds the old volume of 1. 35 frames
        // after it, the file holds the new values.
        EngineHost.RunFrames(25);
        Assert.Equal(1f, Saved().BGMVolue);
        EngineHost.RunFrames(10);
        SaveData saved = Saved();
        Assert.Equal((0.25f, 0.5f, false), (saved.BGMVolue, saved.SEVolume, saved.IsConfirmGathas));
        option.Stamina();
        Assert.True(Printed("動画広告を視聴すると鮮度が100まで回復します"));
    }

    [Fact]
    public void AChangeWithinTheSecondRestartsTheWaitAndLeavingSavesIt()
    {
        // Each change restarts the save wait. At the check, 40 frames have passed since the first
        // change but only 20 since the last, so nothing has been written yet.
        OpenTitle();
        var option = OpenOption();
        option.IsWaveWait(false);
        EngineHost.RunFrames(20);
        option.IsConfirmAllNormalAttack(false);
        EngineHost.RunFrames(20);
        Assert.True(Saved().IsWaveWait);
        // Closing the scene writes the pending changes without waiting out the delay.
        SceneController.Instance.CloseScene(Scene._Option);
        RunUntil(() => !SceneLoaded(Scene._Option));
        Assert.Equal((false, false), (Saved().IsWaveWait, Saved().IsConfirmAllNormalAttack));
    }

    // ---- 47 difficulty ----

    [Fact]
    public void DifficultyIsRefusedBeforeTheFirstEnding()
    {
        // IsCanChangeDifficulty is not set, so the message refuses the change and the normal icon
        // stays lit.
        OpenTitle();
        var option = OpenOption();
        option.ChangeDifficulty(1);
        Assert.True(Printed("モードをハードコアにすると\n敵のHPとドロップ率が2倍になります\nハードコアに変更するには\n1度ノーマルでクリアする必要があります"));
        Assert.Equal(0, Saved().Difficulty);
        Assert.Equal(new[] { true, false }, Icons(option));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AfterTheEndingDifficultyChangesOnlyWhenConfirmed(bool yes)
    {
        // Once the change is allowed, the hardcore icon lights while the question is open. It goes
        // back to normal only if the answer is No.
        OpenTitle();
        SaveData.Instance.IsCanChangeDifficulty = true;
        var option = OpenOption();
        option.ChangeDifficulty(1);
        Assert.True(Printed("モードをハードコアに変更します\nモードがハードコアの間\n敵のHPとドロップ率が2倍になります"));
        Assert.Equal(new[] { false, true }, Icons(option));
        Answer(yes);
        Assert.Equal(yes ? 1 : 0, Saved().Difficulty);
        Assert.Equal(new[] { !yes, yes }, Icons(option));
        Assert.Equal(yes, Printed("モードをハードコアに変更しました"));
    }

    // ---- 48 data delete ----

    [Fact]
    public void DataDeleteAfterTwoConfirmationsStartsANewSaveAtTheTitle()
    {
        // The ticket count of 7 is saved, but the wave wait change is still pending. A new save
        // must show neither of them.
        OpenTitle();
        SaveData.Instance.Ticket = 7;
        SaveData.Instance.Save();
        var option = OpenOption();
        option.IsWaveWait(false);
        option.DataReset();
        Assert.True(Printed("セーブデータは復元できません！\n本当によろしいですか？"));
        Answer(true);
        Assert.True(Printed("本当に本当によろしいですか？"));
        Answer(true);
        // The title loads behind the loading overlay. The file is read only once that overlay has
        // closed too.
        RunUntil(() => SceneLoaded(Scene._Title) && !SceneLoaded(Scene._Option));
        RunUntil(() => !SceneLoaded(Scene._NowLoading));
        SaveData saved = Saved();
        // Expected new-save defaults: 100 tickets, wave wait on, six allies.
        Assert.Equal((100, true, 6), (saved.Ticket, saved.IsWaveWait, saved.HaveAllys.Count));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ANoAtEitherQuestionKeepsTheSave(bool firstYes)
    {
        // A No at the first or the second question must leave the file and the scene as they were.
        OpenTitle();
        SaveData.Instance.Ticket = 7;
        SaveData.Instance.Save();
        var option = OpenOption();
        option.DataReset();
        Answer(firstYes);
        if (firstYes) Answer(false);
        EngineHost.RunFrames(30);
        Assert.Equal(7, Saved().Ticket);
        Assert.True(SceneLoaded(Scene._Option));
    }

    // ---- 49 takeover ----

    [Fact]
    public void TakeoverKeepsTheArchiveAndShowsTheOpeningOnceANetworkDay()
    {
        OpenTitle();
        // The takeover date comes from network time, so the test waits for it before anything
        // else.
        RunUntil(() => AppData.Instance.IsCompleteNtp);
        SaveData data = SaveData.Instance;
        (data.IsTermsOfService, data.IsOpeningEnd, data.Ticket, data.OpenStage[101], data.OpenStage[102]) = (true, true, 30, 2, 1);
        data.ClearStage.Add(new ClearStageData(103, 1));
        StaminaController.Instance.PaymentStamina(60);
        var option = OpenOption();
        option.DataTakeoverNewGame();
        Answer(true);
        Answer(true);
        RunUntil(() => SceneLoaded(Scene._Title) && !SceneLoaded(Scene._Option));
        RunUntil(() => !SceneLoaded(Scene._NowLoading));
        SaveData saved = Saved();
        // The archive records how far each stage got: stage 101 at 2, stage 102 at 1. Stage 103,
        // which was cleared but never opened, records 0.
        Assert.Equal(new Dictionary<short, byte> { [101] = 2, [102] = 1, [103] = 0 }, saved.OldArchive);
        Assert.Equal((false, 0, false), (saved.IsOpeningEnd, saved.OpenStage.Count, saved.ClearStage[0].IsClear));
        // Paying 60 left stamina at 40. The takeover refills it to 100, keeps the 30 tickets and
        // stamps today's date.
        Assert.Equal((100, 30, DateTime.Today), ((int)saved.Stamina, saved.Ticket, saved.TakeOverDate));
        // IsOpeningEnd is now false, so the title button leads to the opening.
        Find<TitleController>().TitleButton();
        RunUntil(() => SceneLoaded(Scene._Opening));
        RunUntil(() => !SceneLoaded(Scene._NowLoading));
        // A second takeover on the same day is refused.
        OpenOption().DataTakeoverNewGame();
        Assert.True(Printed("強くてニューゲームは\n1日1回しか行なえません"));
    }

    // ---- 50 ads on/off, ad removal; 55 purchases ----

    [Fact]
    public void AdRemovalAnswersUnpaidUntilATestPaysIt()
    {
        OpenTitle();
        var option = OpenOption();
        // IsPress stands in for a button held down. An unpaid purchase must release it.
        SelectableController.IsPress = true;
        option.DontShowMovie();
        EngineHost.RunFrames(2);
        // 255 is the movie count held before the ad removal is paid and after ads are switched
        // back off.
        Assert.Equal((false, 255), (SelectableController.IsPress, (int)Saved().StageClearMovieCount));
        StandInStore.SetPaid("no_ads");
        option.DontShowMovie();
        EngineHost.RunFrames(2);
        // Once the product is paid, the count drops to 0 and the ad-off button hides.
        Assert.Equal(0, Saved().StageClearMovieCount);
        Assert.True(Printed("広告表示をOFFにしました"));
        Assert.False(option.transform.Find("MovieOff").gameObject.activeSelf);
    }

    [Fact]
    public void AdsTurnOnAndBackOffWithTheSpeedCappedAtTwo()
    {
        OpenTitle();
        var option = OpenOption();
        option.DontShowMovieWithPenalty();
        Assert.True(Printed("広告表示をONにしますか？"));
        Answer(true);
        // Switching ads on sets the count somewhere from 4 to 6.
        Assert.InRange(Saved().StageClearMovieCount, 4, 6);
        Assert.True(Printed("広告表示をONにしました"));
        // A battle speed of 8 is above the cap that switching ads back off applies, so it must end
        // at 2.
        SaveData.Instance.BattleSpeed = 8;
        option.DontShowMovieWithPenalty();
        Assert.True(Printed("広告表示をOFFに戻しますか？"));
        Answer(true);
        Assert.Equal((255, 2), ((int)Saved().StageClearMovieCount, Saved().BattleSpeed));
    }

    [Fact]
    public void PurchaseByIdReachesTheStaticHandlerTheProductNames()
    {
        OpenTitle();
        // Logging is switched on so that Printed can see the store's message for an unknown id.
        Debug.unityLogger.logEnabled = true;
        RunUntil(() => UnityIAPManager.Instance.IsInitialized);
        int failed = 0;
        UnityIAPManager.Instance._OnPurchaseFailed += () => failed++;
        UnityIAPManager.Instance.Purchase("nope");
        // The ad removal has not been paid here, so the count stays at 255. Only "nope" fails.
        UnityIAPManager.Instance.Purchase("no_ads");
        EngineHost.RunFrames(2);
        Assert.True(Printed("該当なし : nope"));
        Assert.Equal((1, 255), (failed, (int)Saved().StageClearMovieCount));
    }

    [Fact]
    public void RestoreReappliesOwnedNonConsumablesOnly()
    {
        OpenTitle();
        int stamina = 0;
        // Index 1 is the stamina product. Its handler counts how often the purchase completes.
        UnityIAPManager.Instance.PurchaseProducts[1]._OnCompletePurchase += () => stamina++;
        StandInStore.SetPaid("stamina_heal");
        StandInStore.SetPaid("no_ads");
        UnityIAPManager.Instance.Purchase(1);
        UnityIAPManager.Instance.Purchase(3);
        EngineHost.RunFrames(2);
        // With the save deleted, only the restore can bring the ad removal back.
        SaveData.Instance.Delete();
        var option = OpenOption();
        option.Restore();
        EngineHost.RunFrames(2);
        // The stamina handler still counts 1, so the consumable is not re-run. The ad removal is
        // reapplied, which shows as a count of 0.
        Assert.Equal((1, 0), (stamina, (int)Saved().StageClearMovieCount));
    }

    // ---- 51 sign-in and leaderboard ----

    [Fact]
    public void SignedInPlayerSendsThePartysBattlePowerThenSeesTheLeaderboard()
    {
        OpenTitle();
        Assert.Equal(AppData.AuthenticationState.Success, AppData.Instance.Authentication);
        bool loaded = false;                                                   // the map loads them before the options open
        Func<UniTask> load = async () =>
        {
            await AppData.Instance.LoadFormationDatas(new CancellationTokenSource());
            await AppData.Instance.LoadEquipDatas(new CancellationTokenSource());
            loaded = true;
        };
        // The loads run only as frames are pumped, so the test starts them with Forget and polls
        // the flag.
        load().Forget();
        RunUntil(() => loaded);
        var option = OpenOption();
        Debug.unityLogger.logEnabled = true;
        option.SendScore();
        Answer(true);
        // Alan 113 + Bella 113 + Cody 120 + Dana 119 + Eric 121 + Fay 132, worked out from the ally, weapon and armor CSVs.
        Assert.True(Printed("718で送信に成功しました"));
        Assert.Equal(718, PlayGamesPlatform.Instance.Scores["LEADERBOARD_ID_PLACEHOLDER"]);
        // The leaderboard is opened only after the result message is closed with OK.
        Assert.False(Printed("leaderboard"));
        Press("WindowManager/MessageWindow(Clone)/OKButton");
        EngineHost.RunFrame();
        Assert.True(Printed("Social: no leaderboard UI on this device"));
    }

    [Fact]
    public void AchievementProgressIsTheScoreSent()
    {
        OpenTitle();
        bool? sent = null;
        // The callback runs before SendAchievement returns. If it did not, sent.Value would throw.
        SocialUtil.SendAchievement("first_clear", 100, ok => sent = ok);
        Assert.Equal((true, 100d), (sent.Value, PlayGamesPlatform.Instance.Progress["first_clear"]));
    }

    // ---- 53 links and review ----

    [Fact]
    public void LinkButtonsOpenTheirAddresses()
    {
        OpenTitle();
        OpenOption();
        // The pressed buttons must log their OpenURL lines in the same order as they were pressed.
        foreach (string link in new[] { "PrivacyPolicy", "Review", "Zompara" }) Press("OptionController/" + link);
        Assert.Equal(new[] { "OpenURL http://www.publisher.example/personal-information/", "OpenURL market://details?id=com.DefaultCompany.App",
            "OpenURL market://details?id=jp.co.talvera.games.zombies.paradise" }, Output.Where(line => line.StartsWith("OpenURL")));
    }

    // ---- 54 local notifications ----

    [Fact]
    public void NotificationWaitsForFullStaminaAndFollowsTheSwitch()
    {
        OpenTitle();
        // The notification is timed from network time.
        RunUntil(() => AppData.Instance.IsCompleteNtp);
        AndroidLocalNotification.Scheduled.Clear();
        StaminaController.Instance.PaymentStamina(10);
        // Paying 10 stamina schedules one full-stamina notification 1201 seconds ahead.
        Assert.Contains("[Notification] in 1201s: 鮮度全快 / 鮮度が全回復しました", Output);
        var option = OpenOption();
        // Switching notifications off clears the schedule, and later payments then schedule
        // nothing.
        option.IsNotification(false);
        Assert.Empty(AndroidLocalNotification.Scheduled);
        StaminaController.Instance.PaymentStamina(5);
        Assert.Empty(AndroidLocalNotification.Scheduled);
        // Switching back on schedules exactly one. A heal that fills the stamina back up removes
        // it.
        option.IsNotification(true);
        Assert.Equal("鮮度全快", Assert.Single(AndroidLocalNotification.Scheduled).Title);
        StaminaController.Instance.HealStamina(15);
        Assert.Empty(AndroidLocalNotification.Scheduled);
    }

    // ---- 56 movie ads ----

    [Fact]
    public void MovieAdPausesTheBgmAndHandsOnItsCloseOnce()
    {
        OpenTitle();
        SoundManager sound = SoundManager.Instance;
        CYVINIXMovieManager movie = CYVINIXMovieManager.Instance;
        // The ad and the start BGM must both be loaded before the pause can be checked.
        RunUntil(() => sound.IsCompleteLoadStartBGM && movie.IsLoaded);
        sound.PlayBGM(BGM.Map1);
        int closed = 0;
        movie.Show(() => closed++);
        Assert.True(movie.IsShowing);
        Assert.False(sound.IsPlayBgm);
        RunUntil(() => !movie.IsShowing);
        Assert.Equal(1, closed);
        Assert.True(sound.IsPlayBGM(BGM.Map1));
        RunUntil(() => movie.IsLoaded);
        // Adding 10 here shows that the first callback is not called again: 1 + 10 = 11.
        movie.Show(() => closed += 10);
        RunUntil(() => !movie.IsShowing);
        Assert.Equal(11, closed);
    }

    // ---- 57 banner and interstitial ads ----

    [Fact]
    public void BannerSettingsReachTheSdkAndTheInterstitialShowsAndCloses()
    {
        OpenTitle();
        // dpi 480 / 160 = scale 3: 640 x 100 gives 213 x 33, 320 x 50 gives 106 x 16.
        Assert.Equal(("FREE", 213, 33, "1001", "CENTER", "TOP"), (CYVINIXUnitySDK.AdType, CYVINIXUnitySDK.Width, CYVINIXUnitySDK.Height,
            CYVINIXUnitySDK.AndroidLocationID, CYVINIXUnitySDK.Horizontal, CYVINIXUnitySDK.Vertical));
        Assert.Equal((106, 16, "BOTTOM", "CYVINIXBannerManager"), (CYVINIXBottom.Width, CYVINIXBottom.Height, CYVINIXBottom.Vertical, CYVINIXBottom.MessageObjName));
        // The scale is the inverse of 480 / 160, compared to 5 decimals.
        Assert.Equal(1f / 3, CYVINIXUnitySDK.Scale, 5);
        Assert.Equal("2002", CYVINIXInterstitial2.AndroidInterLocationID);
        CYVINIXBannerManager ads = CYVINIXBannerManager.Instance;
        ADGISProperties slot = ads.InterstitialBanner[1];
        RunUntil(() => slot.IsLoaded);
        int closed = 0;
        slot.CallBack[BannerCallBack.OnInterstitialClose] += () => closed++;
        ads.ShowInterstitial(1);
        // The second call finds the slot no longer loaded and does nothing, so close is counted
        // once.
        ads.ShowInterstitial(1);
        Assert.False(slot.IsLoaded);
        RunUntil(() => slot.IsLoaded);
        Assert.Equal(1, closed);
    }

    [Fact]
    public void BannerSetToShowOnLoadShowsOnceSetUp()
    {
        // _DelayInit is loaded directly. The banner manager is taken from its Targets before it
        // has set itself up.
        UnityEngine.SceneManagement.SceneManager.LoadScene((int)Scene._DelayInit);
        EngineHost.RunFrame();
        CYVINIXBannerManager ads = Field<GameObject[]>(Find<DelayInitController>(), "Targets")
            .Select(t => t.GetComponent<CYVINIXBannerManager>()).First(m => m != null);
        // IsShow is set before the manager's Instance exists, so the banner must appear as soon as
        // setup finishes.
        ads.TopBanner.IsShow = true;
        RunUntil(() => CYVINIXBannerManager.Instance != null);
        Assert.True(ads.TopBanner.IsVisible && CYVINIXUnitySDK.canCallCYVINIX());
    }

    // ---- 58 screenshots ----

    [Fact]
    public void ScreenshotsArePngFilesOfTheRequestedName()
    {
        // A MonoBehaviour is needed to run the capture coroutines.
        var host = EngineHost.CreateSceneObject("Host", typeof(CYVINIXMonoBehaviour)).GetComponent<CYVINIXMonoBehaviour>();
        Camera main = NewCamera("Main Camera"), ui = NewCamera("UI Camera");
        bool done = false;
        // WaitInOrder runs the captures one after another and calls the callback after the last.
        // The unnamed capture writes a timestamped cap_ file.
        host.StartCoroutine(CoroutineUtil.WaitInOrder(() => done = true,
            ScreenShotUtil.CaptchaScreen(main, true, new Rect(0, 0, 100, 50), "rect.png"),
            ScreenShotUtil.CaptchaScreen(main, false),
            ScreenShotUtil.CaptchaScreen("screen.png"),
            ScreenShotUtil.SynthesisCaptchaScreen(new Rect(0, 0, 40, 30), "both.png", new ScreenShotOption(main, false), new ScreenShotOption(ui, true))));
        RunUntil(() => done);
        // The full-screen capture is expected at the host's 1080 x 1920 screen size.
        Assert.Equal(new[] { (100, 50), (1080, 1920), (40, 30) }, new[] { "rect.png", "screen.png", "both.png" }.Select(Png).Select(p => (p.Item1, p.Item2)));
        Assert.Matches(@"^cap_\d{8}_\d{6}\.png$", Path.GetFileName(Assert.Single(Directory.GetFiles(Application.persistentDataPath, "cap_*"))));
    }

    [Fact]
    public void CaptureLeavesNoRenderTargetActive()
    {
        var host = EngineHost.CreateSceneObject("Host", typeof(CYVINIXMonoBehaviour)).GetComponent<CYVINIXMonoBehaviour>();
        bool done = false;
        host.StartCoroutine(CoroutineUtil.WaitInOrder(() => done = true, ScreenShotUtil.CaptchaScreen(NewCamera("Main Camera"), false)));
        RunUntil(() => done);
        // A capture must reset the active render texture when it finishes.
        Assert.Null(RenderTexture.active);
    }

    // ---- helpers: opening the options, and reading the save back ----

    // The option scene, faded to from the current screen as a SceneBehaviour button does.
    static OptionController OpenOption()
    {
        SceneController.Instance.FadeChangeScene(Scene._Option);
        Arrive(Scene._Option);
        return Find<OptionController>();
    }

    static Camera NewCamera(string name) => EngineHost.CreateSceneObject(name, typeof(Camera)).GetComponent<Camera>();

    /// <summary>
    /// The field holds the two toggles of the pair, in the order on, off.
    /// </summary>
    static bool[] IsOn(OptionController option, string pair) => Field<Toggle[]>(option, pair).Select(t => t.isOn).ToArray();

    /// <summary>
    /// One image per difficulty. The lit one is the current difficulty.
    /// </summary>
    static bool[] Icons(OptionController option) => Field<Image[]>(option, "Difficultys").Select(i => i.enabled).ToArray();

    // SaveData's cached instance.
    static readonly FieldInfo SaveInstance = typeof(SaveData).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);

    // What the save file holds, read by the game's loader; the live SaveData stays as it is.
    static SaveData Saved()
    {
        // Load replaces the static instance, so the live object is taken first and put back
        // afterwards. Edits made in the test then stay in place.
        object live = SaveInstance.GetValue(null);
        SaveData.Load();
        SaveData saved = SaveData.Instance;
        SaveInstance.SetValue(null, live);
        return saved;
    }

    // Width, height and colour type (2 RGB, 6 RGBA) of a PNG under persistentDataPath.
    static (int, int, int) Png(string name)
    {
        byte[] png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, name));
        // The 8-byte PNG signature comes first. Bytes 8-15 hold the IHDR chunk length and type.
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8));
        // IHDR stores width and height as big-endian 32-bit values at bytes 16 and 20. The colour
        // type is at byte 25.
        return (png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23], png[25]);
    }
}
