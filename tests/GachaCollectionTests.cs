// Jobs 40-45: the gacha (tickets and paid), ally-slot expansion, the archive, the dictionary and the tips.
// The gacha, dictionary and tips screens have no scene of their own: their controllers are created by type, with the
// scene content the code doesn't hold (list prefabs, purchase products, the expansion frame) built here.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Util.Layout;
using Util.Scenes;
using Util.UI;
using Xunit;

public class GachaCollectionTests : GameTest
{
    // ---- 40 normal gacha ----

    [Fact]
    public void NormalGachaDrawsAnAllyShowsItAndSaves()
    {
        GathaController gatha = Gacha();
        Assert.True(Printed("] Alan (type:A)") && Printed("] Gus (type:A)") && Printed("] ？？？ (未解放)"));
        Assert.True(Printed("GathaController/Ticket] ×100") && Printed("] キャラ　6 / 100") && Printed("] 無料10連ガチャ"));
        gatha.NormalGatha(1);
        Assert.Contains("[WindowManager/QuestionWindow(Clone)/text] 食券×1枚消費して\n1人のキャラを獲得します\n100枚 → 99枚\nよろしいですか？", Output);
        Answer(true);
        FadeOutClip();
        SaveData save = Reloaded();
        AllyData got = save.HaveAllys[6];
        Assert.Contains($"[WindowManager/MessageWindow(Clone)/text] {got.Name}を入手しました", Output);
        Assert.Contains($"[DisplayStatus/Name] {got.Name}", Output);
        Assert.True(Printed("GathaController/Ticket] ×99") && Printed("] キャラ　7 / 100"));
        Assert.Equal(99, save.Ticket);
        Assert.Contains(got.AllyId, save.OpenDictionary);
        Assert.NotEqual(AllyData.GathaType.Premium, got._GathaType);
        TapMessage();
        Assert.False(SelectableController.IsPress);
        gatha.Close();
        EngineHost.RunFrames(20);
        Assert.False(gatha.gameObject.activeSelf);
    }

    [Fact]
    public void ClearedReleaseStageUnlocksTheAllyInThePools()
    {
        Gacha(save => save.ClearStage.Add(new ClearStageData(2, 1)));
        Assert.Contains("[GathaController/NormalGathaList/Content/GathaElement(Clone)/_Text] Hana (type:C)", Output);
        Assert.Contains("[GathaController/PremiumGathaList/Content/GathaElement(Clone)/_Text] Alan (type:A,B)", Output);
        Assert.False(Printed("未解放"));
    }

    [Theory]
    [InlineData(0, "[WindowManager/MessageWindow(Clone)/text] <color=#ff0000>食券が不足しています</color>")]
    [InlineData(3, "[WindowManager/QuestionWindow(Clone)/text] 食券×3枚消費して\n3人のキャラを獲得します\n3枚 → 0枚\nよろしいですか？")]
    public void TenDrawsAreCutToTheTicketsHeld(int tickets, string shown)
    {
        GathaController gatha = Gacha();
        SaveData.Instance.Ticket = tickets;
        gatha.NormalGatha(10);
        EngineHost.RunFrames(2);
        Assert.Contains(shown, Output);
    }

    // Each drawn ally is shown in turn: with the confirmation on, closing its message opens the next; off, they follow by time.
    [Theory]
    [InlineData(true, 2)]
    [InlineData(false, 0)]
    public void GetOkShowsEachDrawnAllyInTurn(bool confirm, int messages)
    {
        GathaController gatha = Gacha();
        SaveData.Instance.IsConfirmGathas = confirm;
        gatha.NormalGatha(2);
        Answer(true);
        for (int i = 0; i < 2; i++)
        {
            FadeOutClip();
            if (confirm) TapMessage();
        }
        RunUntil(() => !SelectableController.IsPress);
        Assert.Equal(7, Find<DisplayStatus>().Index);
        Assert.Equal(messages, Output.Count(line => line.EndsWith("を入手しました")));
        Assert.Equal(98, Reloaded().Ticket);
    }

    // ---- 41 premium gacha ----

    [Fact]
    public void PremiumGachaUnpaidAddsNothing()
    {
        GathaController gatha = Gacha();
        gatha.PremiumGatha(1);
        Assert.Contains("[WindowManager/QuestionWindow(Clone)/text] 120円の課金で\n1人のキャラを獲得します\n課金ガチャをしますか？", Output);
        Debug.unityLogger.logEnabled = true;
        Answer(true);
        EngineHost.RunFrames(30);
        Assert.True(Printed("購入処理失敗 : gatha1, 原因 : UserCancelled"));
        Assert.False(SelectableController.IsPress);
        Assert.Equal(6, SaveData.Instance.HaveAllys.Count);
        Assert.False(SceneLoaded(Scene._NowLoading));
    }

    [Fact]
    public void PremiumGachaPaidDrawsFiveFromThePremiumPool()
    {
        GathaController gatha = Gacha();
        StandInStore.SetPaid("premium_ticket_10");
        gatha.PremiumGatha(5);
        Assert.True(Printed("600円の課金で\n5人のキャラを獲得します"));
        Answer(true);
        FadeOutClip();
        var drawn = Reloaded().HaveAllys.Skip(6).ToList();
        Assert.Equal(5, drawn.Count);
        Assert.All(drawn, ally => Assert.NotEqual(AllyData.GathaType.Normal, ally._GathaType));
        Assert.All(drawn, ally => Assert.True(ally.ReleaseStage == 0));
        Assert.Equal(100, SaveData.Instance.Ticket);
    }

    // ---- 42 ally-slot expansion ----

    [Fact]
    public void FullSlotsOpenTheFrameAndFiftyTicketsAddAHundred()
    {
        GathaController gatha = Gacha();
        ExpansionAllysFrame frame = OpenFrame(gatha, 100);
        Assert.True(Printed("ExpansionFrame(Clone)/Text0] 100 → 200") && Printed("ExpansionFrame(Clone)/Text3] ×50")
            && Printed("ExpansionFrame(Clone)/Text1] 100 → 300\n360円") && Printed("ExpansionFrame(Clone)/HaveTicket] ×100"));
        frame.Choise(0);
        EngineHost.RunFrames(2);
        Assert.Contains("[WindowManager/MessageWindow(Clone)/text] 食券を50枚消費して\nキャラ所持枠を100拡張しました", Output);
        Assert.Contains("[GathaController/HaveAllyCount] キャラ　95 / 200", Output);
        Assert.False(frame.gameObject.activeSelf);
        SaveData save = Reloaded();
        Assert.Equal((50, 200), (save.Ticket, save.HaveAllyMax));
    }

    [Theory]
    [InlineData(200, 150, "ExpansionFrame(Clone)/Text3] ×100", 50, 300)]
    [InlineData(200, 99, "[WindowManager/MessageWindow(Clone)/text] <color=#ff0000>食券が不足しています</color>", 99, 200)]
    [InlineData(300, 100, "ExpansionFrame(Clone)/text] キャラ所持枠がいっぱいです\nこれ以上拡張できません", 100, 300)]
    public void LaterExpansionsCostAHundredUpToThreeHundred(short max, int tickets, string shown, int ticketsAfter, short maxAfter)
    {
        GathaController gatha = Gacha();
        SaveData.Instance.Ticket = tickets;
        ExpansionAllysFrame frame = OpenFrame(gatha, max);
        if (max < 300) frame.Choise(0);
        EngineHost.RunFrames(2);
        Assert.True(Printed(shown));
        Assert.Equal((ticketsAfter, maxAfter), (SaveData.Instance.Ticket, SaveData.Instance.HaveAllyMax));
        Assert.Equal(max == 300, !frame.transform.Find("Button0").gameObject.activeSelf);
    }

    [Theory]
    [InlineData(false, 100)]
    [InlineData(true, 300)]
    public void SlotPurchaseRaisesToTheCapOnlyWhenPaid(bool paid, short maxAfter)
    {
        GathaController gatha = Gacha();
        ExpansionAllysFrame frame = OpenFrame(gatha, 100);
        if (paid) StandInStore.SetPaid("ally_slots");
        frame.Choise(1);
        EngineHost.RunFrames(5);
        Assert.Equal(maxAfter, Reloaded().HaveAllyMax);
        Assert.Equal(paid, Printed("[WindowManager/MessageWindow(Clone)/text] キャラ所持枠を200拡張しました"));
        Assert.Equal(paid, Printed("[GathaController/HaveAllyCount] キャラ　95 / 300"));
        Assert.Equal(!paid, frame.gameObject.activeSelf);
        Assert.False(SelectableController.IsPress);
    }

    [Fact]
    public void RestoreGivesBackThePaidSlotsAfterADataDelete()
    {
        GathaController gatha = Gacha();
        ExpansionAllysFrame frame = OpenFrame(gatha, 100);
        StandInStore.SetPaid("ally_slots");
        frame.Choise(1);
        EngineHost.RunFrames(5);
        SaveData.Instance.Delete();
        Assert.Equal(100, SaveData.Instance.HaveAllyMax);
        frame.ExecuteRestore();
        EngineHost.RunFrames(5);
        Assert.Equal(300, Reloaded().HaveAllyMax);
    }

    // ---- 43 archive ----

    [Fact]
    public void ArchiveListsClearedStagesAndReplaysTheirStory()
    {
        Archive(save => save.ClearStage.Add(new ClearStageData(1, 1)));
        Assert.Contains("[ArchiveElementController/Content/ArchiveElement(Clone)/Title] オープニング", Output);
        Assert.Contains("[ArchiveElementController/Content/ArchiveElement(Clone)/Title] Plains", Output);
        ArchiveElement[] areas = Find<ArchiveElementController>().GetComponentsInChildren<ArchiveElement>();
        Assert.Equal("？？？？？？？？", areas[2].GetComponentInChildren<Text>().text);
        Assert.False(areas[2].GetComponentInChildren<Button>().interactable);
        areas[1].OnClick(Find<SelectArchiveWindow>());
        EngineHost.RunFrames(5);
        Assert.Equal(new[] { "Green Field", "？？？？？？？？", "？？？？？？？？" }, StageTitles());
        Assert.Contains("[SelectArchiveWindow/AreaName] Plains", Output);
        Find<SelectArchiveWindow>().GetComponentInChildren<ArchiveIndex>().OnClick();
        RunUntil(() => SceneLoaded(Scene._Story) && !SceneLoaded(Scene._Archive));
        FadeOutClip();
        Assert.Contains("[StoryController/Page]  1 / 3", Output);
        for (int i = 0; i < 10 && !SceneLoaded(Scene._Archive); i++) { Find<StoryController>()?.Next(); EngineHost.RunFrames(30); }
        Assert.Contains("[StoryController/_Text] Slimes have taken the green field.", Output);
        Assert.Contains("[StoryController/_Text] The field is safe again.", Output);
        Assert.True(SceneLoaded(Scene._Archive) && !SceneLoaded(Scene._Story));
    }

    // Stage 3 has two entries: a cleared one shows the entry played (OpenStage), else an old archive record, else it stays locked.
    [Theory]
    [InlineData(true, -1, "Old Bridge", 1)]
    [InlineData(false, 0, "Old Bridge", 0)]
    [InlineData(true, -1, "？？？？？？？？", -1, false)]
    public void TwoEntryStageShowsThePlayedEntryOrAnOldRecord(bool cleared, int oldRecord, string title, int index, bool openStage = true)
    {
        Archive(save =>
        {
            if (cleared) save.ClearStage.Add(new ClearStageData(3, 1));
            if (cleared && openStage) save.OpenStage[3] = 1;
            if (oldRecord >= 0) save.OldArchive[3] = (byte)oldRecord;
        });
        Find<ArchiveElementController>().GetComponentsInChildren<ArchiveElement>()[1].OnClick(Find<SelectArchiveWindow>());
        EngineHost.RunFrames(5);
        Assert.Equal(title, StageTitles()[2]);
        ArchiveIndex stage = Find<SelectArchiveWindow>().GetComponentsInChildren<ArchiveIndex>()[2];
        Assert.Equal(index >= 0, stage.GetComponentInChildren<Button>().interactable);
        if (index < 0) return;
        stage.OnClick();
        Assert.Equal(index, SaveData.Instance.StageIndex);
        RunUntil(() => SceneLoaded(Scene._Story));
    }

    [Fact]
    public void OpeningReplaysAndReturnsToTheArchive()
    {
        Archive(save => { });
        Find<ArchiveElementController>().GetComponentInChildren<ArchiveElement>().OnClick(Find<SelectArchiveWindow>());
        RunUntil(() => SceneLoaded(Scene._Opening) && !SceneLoaded(Scene._Archive));
        FadeOutClip();
        RunUntil(() => SceneLoaded(Scene._Archive) && !SceneLoaded(Scene._Opening));
    }

    // ---- 44 dictionary ----

    [Fact]
    public void DictionaryShowsKnownAlliesAndTheirBigStand()
    {
        Boot();
        Loading();
        var dictionary = EngineHost.CreateSceneObject(nameof(DictionaryElementController), typeof(DictionaryElementController)).GetComponent<DictionaryElementController>();
        List<DictionaryElement>(dictionary);
        GameScenes.Set(dictionary, "NoHave", Resources.Load<Sprite>("Dictionary/NoHave"));
        FadeOutClip();
        DictionaryElement[] allies = dictionary.GetComponentsInChildren<DictionaryElement>();
        Assert.Equal(8, allies.Length);
        Assert.Contains("[DictionaryElementController/Content/DictionaryElement(Clone)/Name] Fay", Output);
        Assert.Contains("[DictionaryElementController/Content/DictionaryElement(Clone)/Flavor] Quick hands and a quicker smile.", Output);
        Assert.Equal(2, Output.Count(line => line.EndsWith("/Name] ？？？？？？？？")));
        Assert.Equal(new[] { true, true, true, true, true, true, false, false }, allies.Select(a => a.GetComponentInChildren<Button>().interactable));
        Assert.Equal("NoHave", allies[7].transform.Find("Face").GetComponent<Image>().sprite.name);
        allies[4].OnClick();
        Assert.True(dictionary.transform.Find("BigStandParent").gameObject.activeSelf);
        Assert.Equal("stand_5", dictionary.transform.Find("BigStand").GetComponent<Image>().sprite.name);
    }

    // ---- 45 tips ----

    [Fact]
    public void TipsShowOpenAndLockedAndReadingANewTipSavesIt()
    {
        Boot();
        SaveData.Instance.UserName = "Rin";
        SaveData.Instance.NewTips.Add(1);
        TipsElement[] tips = Tips();
        Assert.Contains("[TipsController/Content/TipsElement(Clone)/Title] Tips.1 Welcome", Output);
        Assert.Contains("[TipsController/Content/TipsElement(Clone)/Title] ？？？？？？？？", Output);
        Assert.False(tips[1].GetComponentInChildren<Button>().interactable);
        Image mark = tips[0].transform.Find("New").GetComponent<Image>();
        Assert.True(mark.enabled);
        tips[0].SetText(Window());
        Assert.Contains("[WindowManager/MessageWindow(Clone)/text] Hello Rin. Tap an area on the map then a stage to fight.", Output);
        Assert.False(mark.enabled);
        Assert.Empty(Reloaded().NewTips);
    }

    [Fact]
    public void AnOpenedTipAlreadyReadWritesNothing()
    {
        Boot();
        SaveData.Instance.OpenTips.Add(2);
        TipsElement[] tips = Tips();
        Assert.Contains("[TipsController/Content/TipsElement(Clone)/Title] Tips.2 Formations", Output);
        Assert.True(tips[1].GetComponentInChildren<Button>().interactable);
        tips[1].SetText(Window());
        Assert.True(Printed("/text] Clearing stages can give new formations."));
        Assert.False(System.IO.File.Exists(Util.Save.SaveDataUtil.SavePath));
    }

    // ---- scene content and taps ----

    // The gacha screen over the status panel, opened under the loading overlay as the status screen opens it.
    GathaController Gacha(Action<SaveData> save = null)
    {
        // UnityIAPManager's products, as the _DelayInit scene holds them.
        Boot();
        save?.Invoke(SaveData.Instance);
        Loading();
        var status = EngineHost.CreateSceneObject(nameof(DisplayStatus), typeof(DisplayStatus)).GetComponent<DisplayStatus>();
        GameScenes.Set(status, "RankSprites", new Sprite[8]);
        GameScenes.Set(status, "Accessorys", Children<ArmorElement>(status, "Accessory", 2));
        GameScenes.Set(status, "MateryLv", Children<MasteryStatus>(status, "Mastery", 6));
        GameScenes.Set(status.GetComponentInChildren<WeaponElement>(), "IconImages", new Sprite[6]);
        foreach (ArmorElement armor in status.GetComponentsInChildren<ArmorElement>())
        {
            GameScenes.Set(armor, "IconImages", new Sprite[8]);
            armor.gameObject.AddComponent<Button>();
        }
        var gatha = EngineHost.CreateSceneObject(nameof(GathaController), typeof(GathaController)).GetComponent<GathaController>();
        var back = new UnityEvent();
        back.AddListener(() => gatha.gameObject.SetActive(false));
        GameScenes.Set(status, "OnFadeBack", back);
        foreach (var list in gatha.GetComponentsInChildren<GathaElementController>()) List<GathaElement>(list);
        GameObject prefab = EngineHost.CreatePrefab("ExpansionFrame", typeof(ExpansionAllysFrame));
        prefab.SetActive(false);
        var frame = UnityEngine.Object.Instantiate(prefab, gatha.transform).GetComponent<ExpansionAllysFrame>();
        frame.Texts = Children<Text>(frame, "Text", 4);
        GameScenes.Set(frame, "ExpansionButtons", Children<Button>(frame, "Button", 2));
        GameScenes.Set(frame, "LayoutGroups", new RectTransform[0]);
        foreach (string name in new[] { "OnTicketComplete", "_OnPurchaseComplete" })
        {
            var refresh = new UnityEvent();
            refresh.AddListener(gatha.DisplayTicket);
            GameScenes.Set(frame, name, refresh);
        }
        GameScenes.Set(gatha, "ExpansionFrame", frame.gameObject);
        FadeOutClip();
        return gatha;
    }

    // Fills the party up to five short of the slots, so a ten-draw opens the expansion frame.
    static ExpansionAllysFrame OpenFrame(GathaController gatha, short max)
    {
        SaveData.Instance.HaveAllyMax = max;
        while (SaveData.Instance.HaveAllys.Count < max - 5) SaveData.Instance.HaveAllys.Add(SaveData.Instance.HaveAllys[0].Copy());
        gatha.NormalGatha(10);
        EngineHost.RunFrames(2);
        return gatha.GetComponentInChildren<ExpansionAllysFrame>();
    }

    // The map (its two areas name the archive's areas) and the archive with its stage window; the map is
    // left for the archive once its data is in.
    void Archive(Action<SaveData> save)
    {
        EngineHost.RegisterScene((int)Scene._Map, nameof(Scene._Map), () =>
        {
            var map = EngineHost.CreateSceneObject(nameof(MapController), typeof(MapController)).GetComponent<MapController>();
            map.Areas = new[] { "Plains", "Castle" }.Select((name, i) =>
            {
                var area = Children<Area>(map, "Area" + (i + 1), 1)[0];
                (area.AreaId, area.Name) = ((short)(i + 1), name);
                area.gameObject.SetActive(false);
                return area;
            }).ToList();
            GameScenes.Set(map, "MapScaleSprite", new Sprite[3]);
            new GameObject("Link").transform.SetParent(map.transform.Find("RandomLink"), false);
        });
        EngineHost.RegisterScene((int)Scene._Archive, nameof(Scene._Archive), () =>
        {
            List<ArchiveElement>(EngineHost.CreateSceneObject(nameof(ArchiveElementController), typeof(ArchiveElementController)).GetComponent<ArchiveElementController>());
            var window = EngineHost.CreateSceneObject(nameof(SelectArchiveWindow), typeof(SelectArchiveWindow)).GetComponent<SelectArchiveWindow>();
            List<ArchiveIndex>(window);
            GameScenes.Set(window, "LayoutGroups", new RectTransform[0]);
        });
        Boot();
        save(SaveData.Instance);
        SceneController.Instance.FadeChangeScene(Scene._Map);
        FadeOutClip();
        SceneController.Instance.FadeChangeScene(Scene._Archive);
        RunUntil(() => SceneLoaded(Scene._Archive) && !SceneLoaded(Scene._Map));
        FadeOutClip();
    }

    static string[] StageTitles() => Find<SelectArchiveWindow>().GetComponentsInChildren<ArchiveIndex>().Select(i => i.GetComponentInChildren<Text>().text).ToArray();

    static TipsElement[] Tips()
    {
        Loading();
        var tips = EngineHost.CreateSceneObject(nameof(TipsController), typeof(TipsController)).GetComponent<TipsController>();
        List<TipsElement>(tips);
        FadeOutClip();
        return tips.GetComponentsInChildren<TipsElement>();
    }

    // A list's element prefab and slots under a vertical page manager.
    static void List<T>(Component list) where T : Component
    {
        var page = Children<ScrollAutoPageVertical>(list, "Content", 1)[0];
        GameScenes.Set(list, "ElementPrefab", EngineHost.CreatePrefab(typeof(T).Name, typeof(T)));
        GameScenes.Set(list, "PageManager", page);
        GameScenes.Set(list, "DrawElements", 10);
    }

    static T[] Children<T>(Component parent, string name, int count) where T : Component => Enumerable.Range(0, count).Select(i =>
    {
        GameObject child = EngineHost.CreateSceneObject(count == 1 ? name : name + i, typeof(T));
        child.transform.SetParent(parent.transform, false);
        return child.GetComponent<T>();
    }).ToArray();

    static void Loading()
    {
        SceneController.Instance.AddScene(Scene._NowLoading);
        EngineHost.RunFrames(2);
    }

    // Plays the loading overlay's fade-out clip once its FadeOut is set; five frames run from the clip's event (the
    // overlay's scene closes in the first).
    static void FadeOutClip()
    {
        RunUntil(() => !SceneLoaded(Scene._NowLoading));
        EngineHost.RunFrames(4);
    }

    static MessageWindow Window() => WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();

    // A tap closes the plain message window.
    static void TapMessage()
    {
        RunUntil(() => WindowManager.Instance.GetComponentsInChildren<MessageWindow>().Any(w => w.GetType() == typeof(MessageWindow)));
        UnityEngine.Object.Destroy(WindowManager.Instance.GetComponentsInChildren<MessageWindow>().First(w => w.GetType() == typeof(MessageWindow)).gameObject);
        EngineHost.RunFrames(2);
    }
}
