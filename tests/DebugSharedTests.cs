// Jobs 59-63: the debug log panel, debug status-up, debug-object removal, the act animation sample, and the shared
// list and gauge components (scroll and page lists, LineGuage, UnityEventBehaviour, layout helpers).
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Project.Debugs.Sample;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Util;
using Util.Debugs;
using Util.Guage;
using Util.Layout;
using Util.UI.Buttons;
using Xunit;

public class DebugSharedTests : GameTest
{
    [Fact]
    public void DebugLogPanelRemovesItselfWhileAddLogCallersGoOn()
    {
        Boot();
        Debug.unityLogger.logEnabled = true;
        GameObject panel = EngineHost.CreateSceneObject(nameof(DebugLogPanel), typeof(DebugLogPanel));
        EngineHost.RunFrame();
        Assert.True(panel == null);
        Assert.Null(DebugLogPanel.Instance);
        UniLocalNotification.Initialize(); // as the title does
        StaminaController.Instance.SetNotification();
        Debug.LogError("after the panel");
        Assert.Contains(Output, line => line.StartsWith("[Notification] in ") && line.EndsWith("鮮度全快 / 鮮度が全回復しました"));
        Assert.DoesNotContain(Output, line => line.StartsWith("[DebugLogPanel/LogText]"));
        Sanukin39.AndroidLocalNotification.Scheduled.Clear();
    }

    [Fact]
    public void StatusUpRaisesEveryPartyMemberAndSaves()
    {
        var up = EngineHost.CreateSceneObject(nameof(DebugStatusUp), typeof(DebugStatusUp)).GetComponent<DebugStatusUp>();
        up.Up = DebugStatusUp.ParamUp.STR;
        up.OnClick();
        up.OnClick();
        Assert.Contains("[DebugStatusUp/_Text] 2", Output);
        SaveData.Instance.Dispose();
        // Party order Alan, Eric, Fay, Dana, Cody, Bella: STR 14, 13, 11, 13, 10, 12, each +2.
        Assert.Equal(new short[] { 16, 15, 13, 15, 12, 14 }, SaveData.Instance.PartyMember.Select(m => m.BaseSTR));
    }

    [Fact]
    public void StatusUpStopsAtEachCapAndSkipsEmptySlots()
    {
        SaveData save = SaveData.Instance;
        save.PartyIndex[1] = -1;
        AllyData alan = save.PartyMember[0], bella = save.HaveAllys[1];
        alan.MasteryLv[2] = 98;
        alan.HP = 995;
        alan.WP = 249;
        alan.BaseLUC = 39;
        var up = EngineHost.CreateSceneObject(nameof(DebugStatusUp), typeof(DebugStatusUp)).GetComponent<DebugStatusUp>();
        foreach (var param in new[] { DebugStatusUp.ParamUp.Sword, DebugStatusUp.ParamUp.HP, DebugStatusUp.ParamUp.WP, DebugStatusUp.ParamUp.LUC })
        {
            up.Up = param;
            up.OnClick();
            up.OnClick();
        }
        Assert.Equal(new[] { 1, 99, 10 }, alan.MasteryLv.Skip(1).Take(3).Select(v => (int)v));
        Assert.Equal((999, 250, 40), (alan.HP, (int)alan.WP, (int)alan.BaseLUC));
        // Eric left the party (sword stays 10); Bella's sword 1 and Dana's HP 105 / WP 30 rise in steps.
        Assert.Equal((10, 3), ((int)save.HaveAllys[4].MasteryLv[2], (int)bella.MasteryLv[2]));
        Assert.Equal((125, 34), (save.HaveAllys[3].HP, (int)save.HaveAllys[3].WP));
    }

    [Fact]
    public void DebugObjectGoesWithItsChildrenAsItLoads()
    {
        var menu = new GameObject("DebugMenu");
        menu.SetActive(false);
        menu.AddComponent<DebugActivate>();
        GameObject button = EngineHost.CreateSceneObject(nameof(DebugStatusUp), typeof(DebugStatusUp));
        button.transform.SetParent(menu.transform);
        menu.SetActive(true);
        EngineHost.RunFrame();
        Assert.True(menu == null && button == null);
        Assert.Null(Find<DebugStatusUp>());
    }

    [Fact]
    public void ActSampleListsSelectsAndPlaysQuickStab()
    {
        SampleController sample = Sample(4);
        var done = 0;
        Field<UnityEvent>(sample, "OnCompleteAnime").AddListener(() => done++);
        Field<GameObject>(sample, "ActList").SetActive(true);
        EngineHost.RunFrame();
        SampleActElement[] slots = sample.GetComponentsInChildren<SampleActElement>().Where(e => e != sample.SelectData).ToArray();
        Assert.Equal(new[] { "Shock Wave", "Quick Stab", "Aimed Shot", "Arrow Rain" }, slots.Select(NameOf));
        slots[1].Select();
        Assert.Equal("[SampleController/SelectData/Name] Quick Stab", Output.Last());
        sample.StartAnime();
        Stand stand = sample.Enemys[0].StandAnime;
        Animator anime = Field<Animator>(stand, "Anime");
        Assert.Contains("[Enemy/StandAnime/SkillName] Quick Stab", Output);
        Assert.True(anime.GetBool("SkillName"));
        stand.ChangeActAnime(); // the SkillName clip's event
        Assert.Equal((1.5f, true), (anime.speed, anime.GetBool("Thrust")));
        Assert.Same(BattleController.Instance.ActUnitParent, sample.Enemys[0].transform.parent);
        stand.EffectComplete(); // the thrust clip's event
        Assert.Equal(1f, anime.speed);
        Assert.Contains("[SampleController/Ally/StandAnime/Damage] 1", Output);
        Assert.NotNull(sample.Ally.StandAnime.HitEffectParent.Find("Stab(Clone)"));
        EngineHost.RunFrames(29);
        Assert.Equal(0, done);
        RunUntil(() => done == 1, 5);
        Assert.Contains("[LogController/LogText] Quick Stab\n誰かに1のダメージ", Output);
    }

    [Theory]
    [InlineData(0, "Swing", "ShockWave", 1f)] // Shock Wave hits all foes: the enemy's wave flies to the ally
    [InlineData(2, "Bow", "Arrow", 2f)]       // Aimed Shot hits one foe, at double speed
    public void EffectActFliesToTheAllyThenWaitsASecond(int slot, string trigger, string effect, float speed)
    {
        SampleController sample = Sample(4);
        var done = false;
        Field<UnityEvent>(sample, "OnCompleteAnime").AddListener(() => done = true);
        sample.GetComponentsInChildren<SampleActElement>(true).Where(e => e != sample.SelectData).ElementAt(slot).Select();
        sample.ChangeSpeed = speed;
        sample.StartAnime();
        Stand stand = sample.Enemys[0].StandAnime;
        stand.ChangeActAnime();
        Assert.True(Field<Animator>(stand, "Anime").GetBool(trigger));
        stand.ActAnime(); // the attack clip's event
        Transform shot = BattleController.Instance.EffectParent.Find(effect + "(Clone)");
        Assert.NotNull(shot);
        // 0.3 s of flight, then the 1 s damage wait, both in scaled time.
        int frames = 0;
        RunUntil(() => { frames++; return Printed("[SampleController/Ally/StandAnime/Damage] 1"); });
        Assert.InRange(frames, 9 / speed, 9 / speed + 2);
        Assert.True(shot == null);
        frames = 0;
        RunUntil(() => { frames++; return done; });
        Assert.InRange(frames, 30 / speed, 30 / speed + 2);
    }

    [Theory]
    [InlineData(1)] // a slot count other than DrawElements: the placed child goes, two fresh slots come
    [InlineData(2)] // exactly DrawElements placed: they are the slots
    public void ScrollListRefillsItsSlotsAsTheContentScrolls(int placed)
    {
        SampleController sample = Sample(2, placed: placed);
        Field<GameObject>(sample, "ActList").SetActive(true);
        var content = (RectTransform)Field<ScrollAutoPageBase>(sample, "PageManager").transform;
        var layout = content.GetComponent<VerticalLayoutGroup>();
        SampleActElement[] slots = content.GetComponentsInChildren<SampleActElement>(true);
        Assert.Equal(placed == 2 ? "Placed" : "Act(Clone)", string.Join(",", slots.Select(s => s.name).Distinct()));
        string Shown() => string.Join(",", slots.Where(s => s.gameObject.activeSelf).Select(NameOf));
        EngineHost.RunFrames(2);
        // 4 listed acts of 110 + 10 spacing, padded 5 + 5.
        Assert.Equal((490f, 5, "Shock Wave,Quick Stab"), (content.sizeDelta.y, layout.padding.top, Shown()));
        content.anchoredPosition = new Vector2(0, 250);
        EngineHost.RunFrames(2);
        Assert.Equal((245, "Aimed Shot,Arrow Rain"), (layout.padding.top, Shown()));
        content.anchoredPosition = new Vector2(0, 370);
        EngineHost.RunFrames(2);
        Assert.Equal("Arrow Rain", Shown());
        slots[0].Select();
        Assert.Equal("[SampleController/SelectData/Name] Arrow Rain", Output.Last());
    }

    [Fact]
    public void HorizontalPageWidensTheContentToTheList()
    {
        SampleController sample = Sample(4, horizontal: true);
        Field<GameObject>(sample, "ActList").SetActive(true);
        var content = (RectTransform)Field<ScrollAutoPageBase>(sample, "PageManager").transform;
        content.anchoredPosition = new Vector2(-250, 0);
        EngineHost.RunFrames(2);
        Assert.Equal((490f, 5), (content.sizeDelta.x, content.GetComponent<HorizontalLayoutGroup>().padding.left));
    }

    [Fact]
    public void PageListShowsOnePageAtATime()
    {
        Boot();
        var load = AppData.Instance.LoadCombinationDatas(new CancellationTokenSource()).GetAwaiter();
        RunUntil(() => load.IsCompleted);
        List<CombinationData> datas = AppData.Instance.CombinationDatas.Values.ToList();
        var list = EngineHost.CreateSceneObject("Combinations", typeof(CombinationElementController)).GetComponent<CombinationElementController>();
        GameObject element = EngineHost.CreatePrefab("Combination", typeof(Image), typeof(CombinationElement));
        CombinationElement[] Slots(int count) => Enumerable.Range(0, count).Select(_ => Object.Instantiate(element, list.transform).GetComponent<CombinationElement>()).ToArray();
        GameScenes.Set(list, "Elements", Slots(1));
        var back = Field<Button>(list, "Back");
        var next = Field<Button>(list, "Next");
        list.Show(datas);
        Assert.Equal(new[] { "[Combinations/PageText] 1 / 2", "[Combinations/Combination(Clone)/Name] Twin Strike" }, Output.TakeLast(2));
        Assert.Equal((false, true), (back.interactable, next.interactable));
        list.PageChange(1); // the Next button
        list.PageChange(1);
        Assert.Equal(new[] { "[Combinations/PageText] 2 / 2", "[Combinations/Combination(Clone)/Name] Last Stand" }, Output.TakeLast(2));
        Assert.Equal((true, false, 2), (back.interactable, next.interactable, list.PageIndex));
        CombinationElement[] three = Slots(3);
        GameScenes.Set(list, "Elements", three);
        list.Show(datas);
        Assert.Equal((false, false, false), (Field<Text>(list, "PageText").gameObject.activeSelf, back.interactable, next.interactable));
        Assert.Equal(new[] { true, true, false }, three.Select(e => e.gameObject.activeSelf));
    }

    [Fact]
    public void LineGuageFillsItsTiersAndTrailsTheShadows()
    {
        var guage = EngineHost.CreateSceneObject("HPGuage", typeof(LineGuage)).GetComponent<LineGuage>();
        guage.GuageImages = Enumerable.Range(0, 2).Select(i =>
        {
            var tier = EngineHost.CreateSceneObject("Tier" + i, typeof(GuageImage)).GetComponent<GuageImage>();
            tier.transform.SetParent(guage.transform);
            ((RectTransform)tier.transform).sizeDelta = new Vector2(100, 10);
            tier.ValueImage.fillMethod = Image.FillMethod.Horizontal;
            return tier;
        }).ToList();
        guage.OnShadow = true;
        guage.SetColorBoundaryList(new[] { new ColorBoundary(30, Color.red), new ColorBoundary(100, Color.green) });
        var completed = new List<float>();
        guage.OnComplete = completed.Add;
        guage.Init(200, 200);
        float[] Fill(System.Func<GuageImage, Image> part) => guage.GuageImages.Select(t => part(t).fillAmount).ToArray();
        guage.SetValue(50); // damage: the value and heal shadow drop in 1 s, the damage shadow 2 s later over 2 s
        EngineHost.RunFrames(32);
        Assert.Equal(new[] { 0.5f, 0f, 0.5f, 0f, 1f, 1f }, Fill(t => t.ValueImage).Concat(Fill(t => t.HealShadow)).Concat(Fill(t => t.DamegeShadow)));
        Assert.Equal((50f, Color.red), (completed[0], guage.GuageImages[1].ValueImage.color));
        EngineHost.RunFrames(90);
        Assert.Equal(new[] { 0.5f, 0f }, Fill(t => t.DamegeShadow));
        guage.SetValue(150); // heal: the heal shadow rises in 1 s, the value follows 2 s later
        EngineHost.RunFrames(32);
        Assert.Equal(new[] { 1f, 0.5f, 0.5f, 0f }, Fill(t => t.HealShadow).Concat(Fill(t => t.ValueImage)));
        EngineHost.RunFrames(90);
        Assert.Equal(new[] { 1f, 0.5f }, Fill(t => t.ValueImage));
        Assert.Equal(Color.green, guage.GuageImages[0].ValueImage.color);
    }

    [Fact]
    public void UnityEventBehaviourCountsEveryDelayFromStart()
    {
        var calls = new List<(string, int)>();
        int frame = 0;
        var go = new GameObject("Events");
        go.SetActive(false);
        var events = go.AddComponent<UnityEventBehaviour>();
        UnityAction Note(string name) => () => calls.Add((name, frame));
        Field<UnityEvent>(events, "AwakeEvent").AddListener(Note("awake"));
        Field<UnityEvent>(events, "StartEvent").AddListener(Note("start"));
        var frames = new[] { new FrameDelayUnityEvent { Delay = 3 }, new FrameDelayUnityEvent { Delay = 1 } };
        frames[0].DelayEvent.AddListener(Note("3 frames"));
        frames[1].DelayEvent.AddListener(Note("1 frame"));
        var seconds = new SecondsDelayUnityEvent { Delay = 1.5f };
        seconds.DelayEvent.AddListener(Note("1.5 s"));
        GameScenes.Set(events, "FrameDelayEvents", frames);
        GameScenes.Set(events, "SecondsDelayEvents", new[] { seconds });
        go.SetActive(true);
        for (frame = 1; frame <= 60; frame++) EngineHost.RunFrame();
        Assert.Equal(new[] { ("awake", 0), ("start", 1), ("1 frame", 2), ("3 frames", 4), ("1.5 s", 46) }, calls);
    }

    [Fact]
    public void ButtonGroupColoursThePressedButton()
    {
        var go = new GameObject("Tabs");
        go.SetActive(false);
        var group = go.AddComponent<ButtonGroup>();
        Button[] tabs = Enumerable.Range(0, 3).Select(i =>
        {
            var tab = new GameObject("Tab" + i);
            tab.transform.SetParent(go.transform);
            var button = tab.AddComponent<Button>();
            button.targetGraphic = tab.AddComponent<Image>();
            return button;
        }).ToArray();
        GameScenes.Set(group, "Targets", tabs);
        (group.ActiveColor, group.InactiveColor) = (Color.yellow, Color.black);
        go.SetActive(true);
        string Colours() => string.Join(",", tabs.Select(t => t.image.color == Color.yellow ? "on" : "off"));
        Assert.Equal("on,off,off", Colours());
        tabs[2].OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.Equal("off,off,on", Colours());
        go.SetActive(false);
        go.SetActive(true);
        Assert.Equal("on,off,off", Colours());
    }

    [Fact]
    public void LayoutHelpersTrimTheGridHoldItUprightAndSetAnimationSpeed()
    {
        var panel = new GameObject("Panel");
        ((RectTransform)panel.transform).sizeDelta = new Vector2(700, 300);
        panel.transform.rotation = Quaternion.Euler(0, 0, 30);
        var grid = new GameObject("Grid");
        grid.SetActive(false);
        grid.transform.SetParent(panel.transform, false);
        var layout = grid.AddComponent<GridLayoutGroup>();
        layout.padding = new RectOffset { left = 15, right = 25 };
        (layout.cellSize, layout.spacing) = (new Vector2(150, 150), new Vector2(10, 10));
        grid.AddComponent<SizeCenterController>();
        grid.AddComponent<FreezeRotation>();
        grid.SetActive(true);
        EngineHost.RunFrame();
        // (700 - 15 - 25 + 10) / 160 = 4.19: 4 cells fit, 4 * 160 + 40 - 10 = 670 wide.
        Assert.Equal(new Vector2(670, 100), ((RectTransform)grid.transform).sizeDelta);
        Assert.True(grid.transform.rotation == Quaternion.identity);
        panel.transform.rotation = Quaternion.Euler(0, 0, 90);
        EngineHost.RunFrame();
        Assert.True(grid.transform.rotation == Quaternion.identity);
        var speed = EngineHost.CreateSceneObject("Unit", typeof(ChangeAnimationSpeed)).GetComponent<ChangeAnimationSpeed>();
        speed.Speed = 2;
        Assert.Equal(2f, Field<Animator>(speed, "Anime").GetFloat("Speed"));
    }

    // The act sample's scene: the battle stand-ins it borrows (effects, sprites), the log, one enemy facing the ally,
    // and the act list with its page manager.
    SampleController Sample(int draw, bool horizontal = false, int placed = 0)
    {
        Boot();
        var battle = EngineHost.CreateSceneObject("SampleBattleController", typeof(SampleBattleController)).GetComponent<BattleController>();
        battle.EffectPrefab = new[] { EngineHost.CreatePrefab("ShockWave"), EngineHost.CreatePrefab("Arrow") };
        battle.WeaponHitEffectPrefab = new[] { EngineHost.CreatePrefab("Hit"), EngineHost.CreatePrefab("Slash"), EngineHost.CreatePrefab("Stab") };
        battle.WeaponSprites = new Sprite[6];
        EngineHost.CreateSceneObject(nameof(LogController), typeof(LogController));
        var enemy = EngineHost.CreateSceneObject(nameof(Enemy), typeof(Enemy)).GetComponent<Enemy>();
        var sample = EngineHost.CreateSceneObject(nameof(SampleController), typeof(SampleController)).GetComponent<SampleController>();
        var content = new GameObject("Content");
        content.transform.SetParent(Field<GameObject>(sample, "ActList").transform, false);
        var layout = (HorizontalOrVerticalLayoutGroup)content.AddComponent(horizontal ? typeof(HorizontalLayoutGroup) : typeof(VerticalLayoutGroup));
        layout.spacing = 10;
        layout.padding = new RectOffset { left = 5, right = 5, top = 5, bottom = 5 };
        GameScenes.Set(sample, "PageManager", content.AddComponent(horizontal ? typeof(ScrollAutoPageHorizontal) : typeof(ScrollAutoPageVertical)));
        GameObject act = EngineHost.CreatePrefab("Act", typeof(SampleActElement));
        for (int i = 0; i < placed; i++) Object.Instantiate(act, content.transform).name = "Placed";
        GameScenes.Set(sample, "ElementPrefab", act);
        sample.DrawElements = draw;
        sample.Enemys = new[] { enemy };
        RunUntil(() => content.transform.childCount == draw && NameOf(sample.SelectData) != "");
        EngineHost.RunFrame();
        return sample;
    }

    static string NameOf(SampleActElement e) => Field<Text>(e, "Name").text;
}
