// Jobs 40-45: the gacha (tickets and paid), ally-slot expansion, the archive, the dictionary and the tips, each screen as
// the example's scene table builds it (the gacha, dictionary and tips by type), reached by taps.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Util.Scenes;
using Util.UI;
using Xunit;

/// <summary>
/// Tests for the gacha, slot expansion, archive, dictionary and tips screens. Each screen is opened
/// over a save that the test prepares, driven by taps, and checked through Output and the save as
/// read back by Reloaded.
/// </summary>
public class GachaCollectionTests : GameTest
{
    /// <summary>
    /// The path prefix of the expansion frame's children, joined with a child name in Printed and
    /// Press.
    /// </summary>
    const string Frame = "GathaController/ExpansionFrame/";

    // ---- 40 normal gacha ----

    [Fact]
    public void NormalGachaDrawsAnAllyShowsItAndSaves()
    {
        Gacha();
        Assert.True(Printed("] Alan (type:A)") && Printed("] Gus (type:A)") && Printed("] ？？？ (未解放)"));
        // The header shows the 100 tickets and 6 owned allies out of 100 slots.
        Assert.True(Printed("GathaController/Ticket] ×100") && Printed("] キャラ　6 / 100") && Printed("] 無料10連ガチャ"));
        Press("GathaController/NormalGatha1");
        // The confirmation shows the cost of one ticket and the count before and after, 100 to 99.
        Assert.Contains("[WindowManager/QuestionWindow(Clone)/text] 食券×1枚消費して\n1人のキャラを獲得します\n100枚 → 99枚\nよろしいですか？", Output);
        Answer(true);
        // Waits for both the result message and the end of the loading overlay.
        RunUntil(() => Printed("を入手しました") && !SceneLoaded(Scene._NowLoading));
        SaveData save = Reloaded();
        // The six starting allies fill indexes 0 to 5, so the drawn ally is appended at 6.
        AllyData got = save.HaveAllys[6];
        Assert.Contains($"[WindowManager/MessageWindow(Clone)/text] {got.Name}を入手しました", Output);
        Assert.Contains($"[DisplayStatus/Name] {got.Name}", Output);
        Assert.True(Printed("GathaController/Ticket] ×99") && Printed("] キャラ　7 / 100"));
        Assert.Equal(99, save.Ticket);
        Assert.Contains(got.AllyId, save.OpenDictionary);
        // The normal pool is expected never to yield a premium-only ally.
        Assert.NotEqual(AllyData.GathaType.Premium, got._GathaType);
        Press("WindowManager/MessageWindow(Clone)/OKButton");
        // Closing the message releases the input lock.
        Assert.False(SelectableController.IsPress);
        Press("GathaController/CloseButton");
        RunUntil(() => GameObject.Find("DisplayStatus") == null);
    }

    [Fact]
    public void ClearedReleaseStageUnlocksTheAllyInThePools()
    {
        // Clearing stage 2 unlocks Hana, who is listed as type C, so no entry in either pool stays
        // locked.
        Gacha(save => save.ClearStage.Add(new ClearStageData(2, 1)));
        Assert.Contains("[GathaController/NormalGathaList/Content/Entry7/_Text] Hana (type:C)", Output);
        Assert.Contains("[GathaController/PremiumGathaList/Content/Entry0/_Text] Alan (type:A,B)", Output);
        Assert.False(Printed("未解放"));
    }

    [Theory]
    [InlineData(0, "[WindowManager/MessageWindow(Clone)/text] <color=#ff0000>食券が不足しています</color>")]
    [InlineData(3, "[WindowManager/QuestionWindow(Clone)/text] 食券×3枚消費して\n3人のキャラを獲得します\n3枚 → 0枚\nよろしいですか？")]
    public void TenDrawsAreCutToTheTicketsHeld(int tickets, string shown)
    {
        // Ten draws are cut to the tickets held: with 0 the shortage message shows, and with 3 the
        // question asks for 3, bringing the count to 0.
        Gacha(save => save.Ticket = tickets);
        Press("GathaController/NormalGatha10");
        Assert.Contains(shown, Output);
    }

    // Each drawn ally is shown in turn: with the confirmation on, closing its message opens the next; off, they follow by time.
    [Theory]
    [InlineData(true, 2)]
    [InlineData(false, 0)]
    public void GetOkShowsEachDrawnAllyInTurn(bool confirm, int messages)
    {
        // Two tickets mean two draws, so at most two messages appear.
        Gacha(save => (save.IsConfirmGathas, save.Ticket) = (confirm, 2));
        Press("GathaController/NormalGatha10");
        Answer(true);
        for (int i = 0; i < messages; i++)
        {
            RunUntil(() => GameObject.Find("WindowManager/MessageWindow(Clone)/OKButton") != null);
            Press("WindowManager/MessageWindow(Clone)/OKButton");
        }
        // The display reaches index 7, the second drawn ally (indexes 6 and 7), once the lock is
        // released.
        RunUntil(() => !SelectableController.IsPress && Find<DisplayStatus>().Index == 7);
        Assert.Equal(messages, Output.Count(line => line.EndsWith("を入手しました")));
        // Both tickets are spent whether or not each draw is confirmed.
        Assert.Equal(0, Reloaded().Ticket);
    }

    // ---- 41 premium gacha ----

    [Fact]
    public void PremiumGachaUnpaidAddsNothing()
    {
        Gacha();
        Debug.unityLogger.logEnabled = true; // the logo turned the log off
        Press("GathaController/PremiumGatha1");
        Assert.Contains("[WindowManager/QuestionWindow(Clone)/text] 120円の課金で\n1人のキャラを獲得します\n課金ガチャをしますか？", Output);
        Answer(true);
        // 30 frames give the store its reply, which without a payment is a cancellation.
        EngineHost.RunFrames(30);
        Assert.True(Printed("購入処理失敗 : premium_ticket, 原因 : UserCancelled"));
        Assert.False(SelectableController.IsPress);
        Assert.Equal(6, SaveData.Instance.HaveAllys.Count);
        // A failed purchase adds no ally, releases the lock and never starts loading.
        Assert.False(SceneLoaded(Scene._NowLoading));
    }

    [Fact]
    public void PremiumGachaPaidDrawsFiveFromThePremiumPool()
    {
        Gacha();
        UnityEngine.Purchasing.StandInStore.SetPaid("premium_ticket_10");
        Press("GathaController/PremiumGatha5");
        // 5 allies cost 600 yen, at the same 120 yen per draw as the single draw.
        Assert.True(Printed("600円の課金で\n5人のキャラを獲得します"));
        Answer(true);
        RunUntil(() => Printed("を入手しました"));
        var drawn = Reloaded().HaveAllys.Skip(6).ToList();
        Assert.Equal(5, drawn.Count);
        Assert.All(drawn, ally => Assert.NotEqual(AllyData.GathaType.Normal, ally._GathaType));
        // Premium draws are expected to include no ally held back behind a release stage.
        Assert.All(drawn, ally => Assert.True(ally.ReleaseStage == 0));
        // Paid draws do not touch the tickets.
        Assert.Equal(100, SaveData.Instance.Ticket);
    }

    // ---- 42 ally-slot expansion ----

    [Fact]
    public void FullSlotsOpenTheFrameAndFiftyTicketsAddAHundred()
    {
        // 95 owned allies in 100 slots leave too little room for a ten-draw, so the expansion
        // frame opens instead.
        OpenFrame(100, 100);
        Assert.True(Printed(Frame + "Text0] 100 → 200") && Printed(Frame + "Text3] ×50")
            && Printed(Frame + "Text1] 100 → 300\n360円") && Printed(Frame + "HaveTicket] ×100"));
        Press(Frame + "Button0");
        Assert.Contains("[WindowManager/MessageWindow(Clone)/text] 食券を50枚消費して\nキャラ所持枠を100拡張しました", Output);
        Assert.Contains("[GathaController/HaveAllyCount] キャラ　95 / 200", Output);
        // A used ticket offer removes its button.
        Assert.Null(GameObject.Find(Frame + "Button0"));
        SaveData save = Reloaded();
        // 100 - 50 = 50 tickets left, and the cap is now 200.
        Assert.Equal((50, 200), (save.Ticket, save.HaveAllyMax));
    }

    [Theory]
    [InlineData(200, 150, Frame + "Text3] ×100", 50, 300)]
    [InlineData(200, 99, "[WindowManager/MessageWindow(Clone)/text] <color=#ff0000>食券が不足しています</color>", 99, 200)]
    [InlineData(300, 100, Frame + "text] キャラ所持枠がいっぱいです\nこれ以上拡張できません", 100, 300)]
    public void LaterExpansionsCostAHundredUpToThreeHundred(short max, int tickets, string shown, int ticketsAfter, short maxAfter)
    {
        OpenFrame(max, tickets);
        // At 300 there is nothing to expand, so only the frame's full message is checked.
        if (max < 300) Press(Frame + "Button0");
        Assert.True(Printed(shown));
        Assert.Equal((ticketsAfter, maxAfter), (SaveData.Instance.Ticket, SaveData.Instance.HaveAllyMax));
        // transform.Find is used because GameObject.Find skips inactive objects; the paid button
        // is hidden only at the cap of 300.
        Assert.Equal(max == 300, !Find<GathaController>().transform.Find("ExpansionFrame/Button1").gameObject.activeSelf);
    }

    [Theory]
    [InlineData(false, 100)]
    [InlineData(true, 300)]
    public void SlotPurchaseRaisesToTheCapOnlyWhenPaid(bool paid, short maxAfter)
    {
        OpenFrame(100, 100);
        if (paid) UnityEngine.Purchasing.StandInStore.SetPaid("ally_slots");
        Press(Frame + "Button1");
        // A paid purchase adds 200 slots at once, 100 → 300, and an unpaid one leaves the cap as
        // it was.
        Assert.Equal(maxAfter, Reloaded().HaveAllyMax);
        Assert.Equal(paid, Printed("[WindowManager/MessageWindow(Clone)/text] キャラ所持枠を200拡張しました"));
        Assert.Equal(paid, Printed("[GathaController/HaveAllyCount] キャラ　95 / 300"));
        Assert.Equal(paid, GameObject.Find(Frame + "Button1") == null);
        // The input lock is released whether or not the purchase went through.
        Assert.False(SelectableController.IsPress);
    }

    // ---- 43 archive ----

    [Fact]
    public void ArchiveListsClearedStagesAndReplaysTheirStory()
    {
        // Clearing stage 1 of area 1 opens that area's entry; area 2 stays locked.
        Archive(save => save.ClearStage.Add(new ClearStageData(1, 1)));
        Assert.Contains("[ArchiveElementController/Content/Entry0/Title] オープニング", Output);
        Assert.Contains("[ArchiveElementController/Content/Entry1/Title] Plains", Output);
        Assert.Contains("[ArchiveElementController/Content/Entry2/Title] ？？？？？？？？", Output);
        Press("ArchiveElementController/Content/Entry2/Btn");
        // Tapping a locked entry opens no stage window.
        Assert.False(Printed("[SelectArchiveWindow/AreaName]"));
        Press("ArchiveElementController/Content/Entry1/Btn");
        Assert.Equal(new[] { "Green Field", "？？？？？？？？", "？？？？？？？？" }, StageTitles());
        Assert.Contains("[SelectArchiveWindow/AreaName] Plains", Output);
        // Stage 0 is the only open stage, and it replays its story.
        Press("SelectArchiveWindow/Content/Stage0/Btn");
        RunUntil(() => SceneLoaded(Scene._Story) && !SceneLoaded(Scene._NowLoading));
        Assert.Contains("[StoryController/Page]  1 / 3", Output);
        // The story is advanced at most ten times, 30 frames apart, until the archive has
        // returned; ?. covers the frames after the story is gone.
        for (int i = 0; i < 10 && !SceneLoaded(Scene._Archive); i++) { Find<StoryController>()?.Next(); EngineHost.RunFrames(30); }
        Assert.Contains("[StoryController/_Text] Slimes have taken the green field.", Output);
        Assert.Contains("[StoryController/_Text] The field is safe again.", Output);
        Assert.True(SceneLoaded(Scene._Archive) && !SceneLoaded(Scene._Story));
    }

    // Stage 3 has two entries: a cleared one shows the entry played (OpenStage), else an old archive record, else it stays
    // locked (stage 1, cleared, opens the area).
    [Theory]
    [InlineData(true, -1, "Old Bridge", 1)]
    [InlineData(false, 0, "Old Bridge", 0)]
    [InlineData(true, -1, "？？？？？？？？", -1, false)]
    public void TwoEntryStageShowsThePlayedEntryOrAnOldRecord(bool cleared, int oldRecord, string title, int index, bool openStage = true)
    {
        Archive(save =>
        {
            save.ClearStage.Add(new ClearStageData(1, 1));
            if (cleared) save.ClearStage.Add(new ClearStageData(3, 1));
            // A cleared entry shows only when OpenStage records which entry was played; without
            // it, and with no old record, the stage stays locked.
            if (cleared && openStage) save.OpenStage[3] = 1;
            if (oldRecord >= 0) save.OldArchive[3] = (byte)oldRecord;
        });
        Press("ArchiveElementController/Content/Entry1/Btn");
        Assert.Equal(title, StageTitles()[2]);
        Press("SelectArchiveWindow/Content/Stage2/Btn");
        // Loading starts only when an entry is shown, and StageIndex then holds the entry chosen.
        Assert.Equal(index >= 0, SceneLoaded(Scene._NowLoading));
        if (index >= 0) Assert.Equal(index, SaveData.Instance.StageIndex);
    }

    [Fact]
    public void OpeningReplaysAndReturnsToTheArchive()
    {
        Archive(save => { });
        Press("ArchiveElementController/Content/Entry0/Btn");
        RunUntil(() => SceneLoaded(Scene._Opening) && !SceneLoaded(Scene._Archive));
        RunUntil(() => SceneLoaded(Scene._Archive) && !SceneLoaded(Scene._Opening));
    }

    // ---- 44 dictionary ----

    [Fact]
    public void DictionaryShowsKnownAlliesAndTheirBigStand()
    {
        Open(typeof(DictionaryElementController));
        Assert.Contains("[DictionaryElementController/Content/Ally5/Name] Fay", Output);
        Assert.Contains("[DictionaryElementController/Content/Ally5/Flavor] Quick hands and a quicker smile.", Output);
        Assert.Equal(2, Output.Count(line => line.EndsWith("/Name] ？？？？？？？？")));
        DictionaryElement[] allies = Find<DictionaryElementController>().GetComponentsInChildren<DictionaryElement>();
        // Only the six owned allies can be tapped; the last two are unknown.
        Assert.Equal(new[] { true, true, true, true, true, true, false, false }, allies.Select(a => a.GetComponentInChildren<Button>().interactable));
        Assert.Equal("NoHave", allies[7].transform.Find("Face").GetComponent<Image>().sprite.name);
        // The fifth entry (Ally4) opens the big stand with its own sprite.
        Press("DictionaryElementController/Content/Ally4/_Button");
        Assert.Contains("[DictionaryElementController/BigStandParent] (shown)", Output);
        Assert.Equal("stand_5", GameObject.Find("DictionaryElementController/BigStandParent/BigStand").GetComponent<Image>().sprite.name);
        Press("BigStandParent/CloseButton");
        Assert.Null(GameObject.Find("DictionaryElementController/BigStandParent"));
    }

    // ---- 45 tips ----

    [Fact]
    public void TipsShowOpenAndLockedAndReadingANewTipSavesIt()
    {
        Boot();
        // The name is set before the screen opens; Open then sees DelayInit and does not boot
        // again.
        SaveData.Instance.UserName = "Rin";
        // Marking tip 1 as new gives it the New mark, and reading it clears the mark and empties
        // NewTips in the save.
        SaveData.Instance.NewTips.Add(1);
        Open(typeof(TipsController));
        Assert.Contains("[TipsController/Content/Tip0/Title] Tips.1 Welcome", Output);
        Assert.Contains("[TipsController/Content/Tip1/Title] ？？？？？？？？", Output);
        Image mark = GameObject.Find("TipsController/Content/Tip0/New").GetComponent<Image>();
        Assert.True(mark.enabled);
        Press("TipsController/Content/Tip1/_Button");
        // A locked tip opens no window.
        Assert.False(Printed("[TipsController/TipsWindow] (shown)"));
        Press("TipsController/Content/Tip0/_Button");
        Assert.Contains("[TipsController/TipsWindow/text] Hello Rin. Tap an area on the map then a stage to fight.", Output);
        Assert.False(mark.enabled);
        Assert.Empty(Reloaded().NewTips);
        Press("TipsController/TipsWindow/OKButton");
        Assert.Null(GameObject.Find("TipsController/TipsWindow"));
    }

    [Fact]
    public void AnOpenedTipAlreadyReadWritesNothing()
    {
        Boot();
        SaveData.Instance.OpenTips.Add(2);
        Open(typeof(TipsController));
        Assert.Contains("[TipsController/Content/Tip1/Title] Tips.2 Formations", Output);
        Press("TipsController/Content/Tip1/_Button");
        Assert.True(Printed("/text] Clearing stages can give new formations."));
        // A tip that is already open and not new is read without any save file being written.
        Assert.False(System.IO.File.Exists(Util.Save.SaveDataUtil.SavePath));
    }

    // ---- the screens and taps ----

    // The gacha, made by type over a save the caller sets up; its loading overlay has closed.
    void Gacha(Action<SaveData> save = null)
    {
        Boot();
        save?.Invoke(SaveData.Instance);
        Open(typeof(GathaController));
    }

    void Open(Type screen)
    {
        // Boots only when the DelayInit scene is not loaded yet, so a save a test has already
        // prepared stays in place.
        if (!SceneLoaded(Scene._DelayInit)) Boot();
        GameScenes.Create(screen);
        // Two frames let the new screen set itself up.
        EngineHost.RunFrames(2);
        Arrive(Scene._DelayInit);
    }

    // Fills the party up to five short of the slots, so a ten-draw opens the expansion frame.
    void OpenFrame(short max, int tickets)
    {
        Gacha(save =>
        {
            (save.HaveAllyMax, save.Ticket) = (max, tickets);
            while (save.HaveAllys.Count < max - 5) save.HaveAllys.Add(save.HaveAllys[0].Copy());
        });
        Press("GathaController/NormalGatha10");
    }

    // The map, visited first, has loaded the stages and named its areas; the archive is opened from there.
    void Archive(Action<SaveData> save)
    {
        Boot();
        save(SaveData.Instance);
        // Loads the stage data and names the areas as the map would, because the archive's titles
        // come from both.
        var load = AppData.Instance.LoadStageDatas(new CancellationTokenSource()).GetAwaiter();
        RunUntil(() => load.IsCompleted);
        (Area.Names[1], Area.Names[2]) = ("Plains", "Castle");
        SceneController.Instance.FadeChangeScene(Scene._Archive);
        Arrive(Scene._Archive);
    }

    /// <summary>
    /// The title text of each stage row, in the window's order.
    /// </summary>
    static string[] StageTitles() => Find<SelectArchiveWindow>().GetComponentsInChildren<ArchiveIndex>().Select(i => i.GetComponentInChildren<Text>().text).ToArray();
}
