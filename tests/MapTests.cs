using System;
using System.Linq;
using Sanukin39;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Util.Scenes;
using Xunit;

// Jobs 15-21: the map, its areas and stages, stage entry, login bonus, fever and stamina.
public class MapTests : GameTest
{
    const string Q = "？？？？？？？？";
    static SaveData Save => SaveData.Instance;
    static DateTime Now => AppData.Instance.NetworkTime;

    // Job 15: the tables are loaded, queued messages show one after another, then an empty party goes to the status screen.
    [Fact]
    public void MapStartShowsQueuedMessagesThenSendsEmptyPartyToStatus()
    {
        OpenMap(() =>
        {
            MapController.LogStack.Enqueue("First news");
            MapController.LogStack.Enqueue("Second news");
            Save.PartyIndex = new[] { -1, -1, -1, -1, -1, -1 };
        });
        Assert.Equal((4, 2, "Knight Plate"), (AppData.Instance.StageDatas.Count, AppData.Instance.FormationDatas.Count, AppData.Instance.ArmorDatas[28].Name));
        Assert.Equal("First news", CloseMessage());
        Assert.Equal("Second news", CloseMessage());
        Assert.Equal("パーティーを編成してください(仮)", CloseMessage());
        RunUntil(() => SceneLoaded(Scene._Status) && !SceneLoaded(Scene._Map));
    }

    // Job 15: the scale button steps 1 -> 0.66 -> canvas height / 4000 -> 1 and rescales the scroll position.
    [Fact]
    public void MapScaleCyclesThreeLevels()
    {
        OpenMap();
        var map = Find<MapController>();
        var scroll = Field<ScrollRect>(map, "Map");
        while (scroll.content.localScale != Vector3.one) map.ChangeMapScale(); // the level is kept across visits
        scroll.normalizedPosition = new Vector2(0.5f, 0.5f);
        foreach (var (scale, position) in new[] { (0.66f, 0.33f), (0.5f, 0.25f), (1f, 0.5f) })
        {
            Press("MapController/MapScaleButton");
            Assert.Equal(scale, scroll.content.localScale.x, 4);
            Assert.Equal(position, scroll.normalizedPosition.y, 4);
        }
        Assert.Equal("scale0", Field<Image>(map, "MapScaleButton").sprite.name);
    }

    // Job 16: only areas with an open stage show, NEW marks come from the save, and a tap lists the area's stages.
    [Fact]
    public void AreaSelectClearsNewMarkAndListsItsStages()
    {
        OpenMap(() => { Save.NewStageInArea.Add(1); Save.NewStageInStage.Add(1); });
        Assert.True(areas[0].gameObject.activeSelf && areas[0].IsNew.enabled);
        Assert.False(areas[1].gameObject.activeSelf);
        StageIndex[] stages = SelectArea();
        Assert.False(areas[0].IsNew.enabled);
        Assert.Empty(Reloaded().NewStageInArea);
        Assert.Contains("[MapController/_AreaSelectWindow/StageName] Plains", Output);
        Assert.Equal(new[] { "Green Field", Q, Q }, stages.Select(Name));
        Assert.Equal(new[] { true, false, false }, stages.Select(s => Field<Button>(s, "_Button").interactable));
        Assert.True(Field<Image>(stages[0], "IsNew").enabled);
        Assert.Equal(30 + 3 * 110 + 2 * 10, ((RectTransform)Field<ScrollRect>(Find<AreaSelectWindow>(), "ScrollRect").transform).sizeDelta.y);
        EngineHost.Tap(Field<Button>(stages[0], "_Button").gameObject);
        Assert.Empty(Reloaded().NewStageInStage);
        Assert.Contains("[MapController/_StageSelectWindow/EpisodeName] Green Field", Output);
    }

    // Job 16: stage 2 opens when stage 1 is cleared; stage 3 has two entries and shows the one OpenStage names;
    // area 2 (stage 150) opens when stages 2 and 3 are cleared.
    [Theory]
    [InlineData(new short[] { 1 }, -1, "Green Field|Forest Path|" + Q, false)]
    [InlineData(new short[] { 1 }, 1, "Green Field|Forest Path|Old Bridge at Night", false)]
    [InlineData(new short[] { 2, 3 }, 0, "Green Field|" + Q + "|Old Bridge", true)]
    public void StageUnlockRules(short[] cleared, int openEntry, string names, bool castleOpen)
    {
        OpenMap(() =>
        {
            foreach (short id in cleared) Save.ClearStage.Add(new ClearStageData(id, 2));
            if (openEntry >= 0) Save.OpenStage[3] = (byte)openEntry;
        });
        Assert.Equal(castleOpen, areas[1].gameObject.activeSelf);
        Assert.Equal(names, string.Join("|", SelectArea().Select(Name)));
    }

    // Job 17: a first try lists the rewards, pays the cost, saves the battle state and opens the before-story.
    [Fact]
    public void StageEntryPaysStaminaSavesBattleAndOpensStory()
    {
        OpenMap();
        OpenStage(1, 0);
        const string W = "[MapController/_StageSelectWindow/";
        Assert.Contains(W + "CanGetItem] 食券×5枚　(初回クリア時)\n" + Q + "\n" + Q, Output);
        Assert.Contains(W + "StaminaCount] 5", Output);
        Assert.Contains(W + "WaveCount] 1", Output);
        Assert.Contains(W + "text] この場所に入りますか？", Output);
        EngineHost.Tap(StageWindow.YesButton.gameObject);
        SaveData saved = Reloaded();
        Assert.Equal((95, true, false), (saved.Stamina, saved.IsBattling, saved.IsNowBattleFeaver));
        Assert.Equal((1, 0, 1, 0), (saved.StageId, saved.StageIndex, saved.NowWaveCount, saved.Turn));
        Assert.InRange((Now - saved.LastStaminaHealTime).TotalSeconds, 0, 3);
        RunUntil(() => SceneLoaded(Scene._Story) && !SceneLoaded(Scene._Map));
    }

    // Job 17: a boss stage costs 20 % more on the first try and shows the boss star; once cleared the boss wave is
    // skipped, the full cost applies, the obtained rewards are named, the last stage keeps a rollback snapshot and
    // the battle starts without the story.
    [Fact]
    public void BossStageCostsMoreUntilClearedThenGoesStraightToBattle()
    {
        OpenMap(() => Save.Stamina = 150);
        OpenStage(150, 0);
        Assert.Equal(("24", "2", false), (Text("StaminaCount"), Text("WaveCount"), Field<GameObject>(StageWindow, "IsClear").activeSelf));
        Assert.Equal(new[] { true, true, true, true, true, true }, Stars().Select(s => s.enabled));
        Assert.Equal("boss", Stars()[5].sprite.name);
        Save.ClearStage.Add(new ClearStageData(150, 2) { IsGet = new[] { true, true } });
        OpenStage(150, 0);
        Assert.Equal("食券×20枚　済\nKnight Plate ★4　済\nDragon Spear ★4\n食券×5枚", Text("CanGetItem"));
        Assert.Equal(("20", "1", true), (Text("StaminaCount"), Text("WaveCount"), Field<GameObject>(StageWindow, "IsClear").activeSelf));
        Assert.Equal(new[] { true, true, true, true, true, false }, Stars().Select(s => s.enabled));
        StageWindow.Answer(true);
        Assert.Equal(130, Reloaded().Stamina);
        Assert.NotNull(Field<string>(Save, "RollBackDataStr"));
        RunUntil(() => SceneLoaded(Scene._Battle) && !SceneLoaded(Scene._Map));
    }

    // Job 17: formation and first-clear equipment stay hidden on a first try and are named once obtained.
    [Theory]
    [InlineData(2, 0, false, Q + "\n" + Q)]
    [InlineData(2, 0, true, "陣形：Shield Wall　済\n" + Q)]
    [InlineData(3, 1, true, "食券×10枚　済\nAnklet ★2　済\n" + Q)]
    public void StageRewardLines(short stage, int entry, bool cleared, string lines)
    {
        OpenMap(() => { if (cleared) { Save.ClearStage.Add(new ClearStageData(stage, 1)); Save.HaveFormation.Add(2); } });
        OpenStage(stage, entry);
        Assert.Equal(lines, Text("CanGetItem"));
    }

    // Job 17: without enough stamina the heal window opens, entry is refused and nothing is saved; healing by the
    // movie ad makes the stage window offer entry again.
    [Fact]
    public void ShortStaminaOpensHealWindowAndRefusesEntry()
    {
        OpenMap(() => (Save.Stamina, Save.LastStaminaHealTime) = (3, Now));
        OpenStage(1, 0);
        const string Short = "<color=#ff0000>鮮度が足りません</color>";
        Assert.Contains("[WindowManager/StaminaHealWindow(Clone)/text] " + Short, Output);
        Assert.Equal((Short, false), (StageWindow.Message, Field<Button>(StageWindow, "Submit").interactable));
        StageWindow.Answer(true);
        EngineHost.RunFrames(30);
        Assert.Equal((3, false), (Reloaded().Stamina, Save.IsBattling));
        Assert.True(SceneLoaded(Scene._Map));
        HealWindow().Choise(0);
        RunUntil(() => Save.Stamina == 100);
        EngineHost.RunFrames(2);
        Assert.Equal("この場所に入りますか？", StageWindow.Message);
    }

    // Job 17: a window once hidden by zero scale follows the stamina again when a stage opens it: a heal offers entry.
    [Fact]
    public void StageWindowHiddenByZeroScaleFollowsStaminaWhenOpenedAgain()
    {
        OpenMap();
        OpenStage(1, 0);
        StageWindow.transform.localScale = Vector3.zero;
        EngineHost.RunFrames(2);
        StageWindow.transform.localScale = Vector3.one;
        (Save.Stamina, Save.LastStaminaHealTime) = (3, Now);
        OpenStage(1, 0);
        HealWindow().Choise(0);
        RunUntil(() => Save.Stamina == 100);
        EngineHost.RunFrames(2);
        Assert.Equal(("この場所に入りますか？", true), (StageWindow.Message, Field<Button>(StageWindow, "Submit").interactable));
    }

    // Job 17: a stage with no first-clear reward and no drop opens with an empty reward list.
    [Fact]
    public void StageWithNothingToGetOpensWithAnEmptyList()
    {
        OpenMap();
        AppData.Instance.StageDatas[4] = new() { new StageData("1,4,,,,,Quiet Field,,,5,1,1,,,0,0".Split(',').ToList()) };
        OpenStage(4, 0);
        Assert.Equal(("", "この場所に入りますか？"), (Text("CanGetItem"), StageWindow.Message));
    }

    // Job 18: a new network day advances the bonus index, shows the panel with the days before it dimmed, and the
    // clip's end event hands out the day's tickets, kept in the save a restart reads.
    [Fact]
    public void LoginBonusOnNewDayGivesTheDaysTickets()
    {
        OpenMap(() => { Save.LastLoginDay = Now.Date.AddDays(-1); Save.LoginBonusIndex = 1; });
        Assert.True(bonus.gameObject.activeSelf);
        Assert.Equal(new[] { 0.5f, 0.5f, 1f, 1f }, bonus.Datas.Take(4).Select(d => d.GetComponentInChildren<Graphic>().color.a));
        SaveData saved = Reloaded();
        Assert.Equal((2, Now.Date, 130), (saved.LoginBonusIndex, saved.LastLoginDay, saved.Ticket));
        Assert.Equal("ログインボーナス\n食券を30枚獲得しました", CloseMessage());
        Press("_LoginBonusController/_Button");
        Assert.False(bonus.gameObject.activeSelf);
    }

    // Job 18: the SP kind fills each party member's SP up to its maximum (3); the index wraps after the last day; the
    // first login only records the day; a second login on the same day shows nothing.
    [Theory]
    [InlineData(0, 1, 1, true)]
    [InlineData(6, 11, 0, true)]
    [InlineData(255, -1, 255, false)]
    [InlineData(3, 0, 3, false)]
    public void LoginBonusDays(int index, int lastLoginDaysAgo, int expectedIndex, bool shown)
    {
        OpenMap(() =>
        {
            if (lastLoginDaysAgo >= 0) Save.LastLoginDay = Now.Date.AddDays(-lastLoginDaysAgo);
            Save.LoginBonusIndex = (byte)index;
            Save.PartyMember[0].SP = 1;
        });
        SaveData saved = Reloaded();
        Assert.Equal((expectedIndex, Now.Date, shown), (saved.LoginBonusIndex, saved.LastLoginDay, bonus.gameObject.activeSelf));
        if (expectedIndex != 1) return;
        Assert.Equal("ログインボーナス\nパーティー全員のSPが20回復しました", CloseMessage());
        Assert.All(Save.PartyMember, ally => Assert.Equal(3, ally.SP));
    }

    // Job 19: the question, a movie ad through the ad stand-in, then the fever runs from the message's close with its
    // timer; a stage entered during it is a fever battle.
    [Fact]
    public void FeverAfterMovieAdStartsTimerAndMarksTheBattle()
    {
        OpenMap();
        var fever = Find<FeaverController>();
        RunUntil(() => Field<Button>(fever, "_Button").interactable);
        fever.Fever();
        EngineHost.RunFrames(2);
        Answer(true);
        RunUntil(() => WindowManager.Instance.GetComponentsInChildren<MessageWindow>().Any(m => m.Message == "フィーバーしました"));
        Assert.InRange((Now - Reloaded().StartFeaver).TotalSeconds, 0, 3);
        Assert.Equal("フィーバーしました", CloseMessage());
        Assert.Matches(@"^\[FeaverController/Timer\] フィーバー中\n残り 0(3:00|2:5\d)$", Output.Last(l => l.StartsWith("[FeaverController/Timer]")));
        Assert.False(Field<Button>(fever, "_Button").interactable);
        OpenStage(1, 0);
        StageWindow.Answer(true);
        Assert.True(Reloaded().IsNowBattleFeaver);
    }

    // Job 19: the timer counts the fever down from its start, then the cool time to 780 s; after that it is blank and
    // the button follows the ad's loading; a "no" to the question plays no ad.
    [Theory]
    [InlineData(30.5, "フィーバー中\n残り 02:29", false)]
    [InlineData(300.5, "フィーバー可能まで\n残り 07:59", false)]
    [InlineData(800, "", true)]
    public void FeverTimer(double secondsAgo, string timer, bool canStart)
    {
        OpenMap();
        var fever = Find<FeaverController>();
        EngineHost.RunFrames(5);
        Save.StartFeaver = Now.AddSeconds(-secondsAgo);
        EngineHost.RunFrame();
        Assert.Equal((timer, canStart), (Field<Text>(fever, "Timer").text, Field<Button>(fever, "_Button").interactable));
        fever.Fever();
        EngineHost.RunFrames(2);
        Answer(false);
        EngineHost.RunFrames(10);
        Assert.False(Talvera.Ad.CYVINIX.Movie.CYVINIXMovieManager.Instance.IsShowing);
        Assert.DoesNotContain(WindowManager.Instance.GetComponentsInChildren<MessageWindow>(), m => m.Message == "フィーバーしました");
    }

    // Job 20: one point per 120 s up to 100, the left-over seconds carried to the next point and the timer showing
    // what is left of it; full blanks the timer and cancels the notification.
    [Theory]
    [InlineData(50, 250.5, 52, "あと 109")]
    [InlineData(99, 1000.5, 100, "")]
    public void StaminaRegenerates(int stamina, double secondsAgo, int expected, string timer)
    {
        OpenMap();
        (Save.Stamina, Save.LastStaminaHealTime) = ((byte)stamina, Now.AddSeconds(-secondsAgo));
        EngineHost.RunFrame();
        Assert.Equal(expected == 100 ? "100 / 100" : $"<color=#00000000>0</color>{expected} / 100", Field<Text>(StaminaController.Instance, "StaminaText").text);
        Assert.Equal(timer, Field<Text>(StaminaController.Instance, "Timer").text);
        if (expected < 100) Assert.InRange((Now - Save.LastStaminaHealTime).TotalSeconds, 10.4, 11);
        else Assert.Empty(AndroidLocalNotification.Scheduled);
        Assert.Equal(expected, Reloaded().Stamina);
    }

    // Job 20: paying from 100 restarts the clock and schedules the "full" notification; paying below 100 keeps the
    // clock; a cost above the stamina is refused; a heal may pass 100 up to 200.
    [Fact]
    public void StaminaPaymentAndHeal()
    {
        OpenMap();
        var stamina = StaminaController.Instance;
        DateTime old = Now.AddSeconds(-30.5);
        Save.LastStaminaHealTime = old;
        Assert.True(stamina.PaymentStamina(10));
        Assert.Equal(90, Reloaded().Stamina);
        Assert.InRange((Now - Save.LastStaminaHealTime).TotalSeconds, 0, 3); // saved to the second
        Assert.Contains("[Notification] in 1201s: 鮮度全快 / 鮮度が全回復しました", Output);
        Save.LastStaminaHealTime = old;
        Assert.True(stamina.PaymentStamina(20));
        Assert.Equal(70, Reloaded().Stamina);
        Assert.InRange((old - Save.LastStaminaHealTime).TotalSeconds, 0, 1); // saved to the second
        Assert.Contains("[Notification] in 3571s: 鮮度全快 / 鮮度が全回復しました", Output);
        Assert.False(stamina.PaymentStamina(71));
        Assert.Equal(70, Save.Stamina);
        Assert.Equal(130, stamina.HealStamina(200));
        Assert.Equal((200, ""), (Reloaded().Stamina, Field<Text>(stamina, "Timer").text));
    }

    // Job 21: the purchase answers unpaid (heals nothing, releases the press lock); the movie ad heals up to 100.
    [Fact]
    public void HealWindowUnpaidPurchaseHealsNothingAndMovieHealsTo100()
    {
        OpenMap(() => (Save.Stamina, Save.LastStaminaHealTime) = (37, Now));
        Press("StaminaController/HealButton");
        Assert.Contains("[WindowManager/StaminaHealWindow(Clone)/MovieButton/Text] 動画広告を視聴すると鮮度が100まで回復します", Output);
        Debug.unityLogger.logEnabled = true;
        Util.UI.SelectableController.IsPress = true;
        HealWindow().Choise(1);
        RunUntil(() => Printed("購入処理失敗 : stamina_heal, 原因 : UserCancelled"));
        Assert.Equal((37, false), (Reloaded().Stamina, Util.UI.SelectableController.IsPress));
        HealWindow().Choise(0);
        RunUntil(() => HealWindow() == null);
        Assert.Equal("鮮度が63回復しました", CloseMessage());
        Assert.Equal(100, Reloaded().Stamina);
    }

    // Job 21: a paid purchase of product 1 heals up to 200 and gives each party member one SP (never past 3).
    [Fact]
    public void HealWindowPaidPurchaseHealsTo200AndAddsSP()
    {
        OpenMap(() =>
        {
            (Save.Stamina, Save.LastStaminaHealTime) = (37, Now);
            Save.PartyMember[0].SP = 1;
        });
        Press("StaminaController/HealButton");
        StandInStore.SetPaid("stamina_heal");
        HealWindow().Choise(1);
        RunUntil(() => HealWindow() == null);
        Assert.Equal("鮮度が163回復しました\nパーティー全員のSPが1回復しました", CloseMessage());
        SaveData saved = Reloaded();
        Assert.Equal(200, saved.Stamina);
        Assert.Equal(new[] { 2, 3, 3, 3, 3, 3 }, saved.PartyMember.Select(a => (int)a.SP));
    }

    // ---- helpers: the map scene's content, as the scene file would hold it ----

    static Area[] areas => Find<MapController>().Areas.ToArray();
    static LoginBonusController bonus => Field<LoginBonusController>(Find<MapController>(), "_LoginBonusController");
    StageSelectWindow StageWindow => Find<MapController>()._StageSelectWindow;

    // Boots and taps the title (terms accepted, opening seen), then waits until the map's start has faded the loading
    // overlay out. `before` changes the save before the tap.
    void OpenMap(Action before = null)
    {
        Boot();
        Find<LogoController>().ChangeScene();
        RunUntil(() => SceneLoaded(Scene._Title) && !SceneLoaded(Scene._Logo) && AppData.Instance.IsCompleteNtp);
        Save.IsTermsOfService = Save.IsOpeningEnd = true;
        before?.Invoke();
        Save.Save();
        Find<TitleController>().TitleButton();
        Arrive(Scene._Map);
    }

    // Taps area 1 and waits for its stage list.
    StageIndex[] SelectArea()
    {
        EngineHost.Tap(areas[0].gameObject);
        StageIndex[] List() => Find<AreaSelectWindow>().GetComponentsInChildren<StageIndex>();
        RunUntil(() => List().Length == 3 && List().All(s => Name(s) != "") && Find<AreaSelectWindow>().transform.localScale == Vector3.one);
        EngineHost.RunFrames(2);
        return List();
    }

    static string Name(StageIndex s) => Field<Text>(s, "StageName").text;
    string Text(string field) => Field<Text>(StageWindow, field).text;
    Image[] Stars() => Field<Image[]>(StageWindow, "Difficulty");

    // Opens a stage's window as its list entry would.
    void OpenStage(short stage, int entry)
    {
        StageWindow.Initialize(stage, entry);
        EngineHost.RunFrames(2);
    }

    static StaminaHealWindow HealWindow() => WindowManager.Instance.GetComponentInChildren<StaminaHealWindow>();

    // The newest message window's text; closes it as its button would and runs a few frames.
    static string CloseMessage()
    {
        MessageWindow window = WindowManager.Instance.GetComponentsInChildren<MessageWindow>().Last();
        string text = window.Message;
        UnityEngine.Object.Destroy(window.gameObject);
        EngineHost.RunFrames(3);
        return text;
    }
}
