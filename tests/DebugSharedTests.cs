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

/// <summary>
/// Tests for the debug tools and the shared list, gauge, event and layout components. Each test
/// builds its objects through the GameTest helpers, then checks the lines gathered in Output, the
/// save data, or private fields read with Field.
/// </summary>
public class DebugSharedTests : GameTest
{
    [Fact]
    public void DebugLogPanelRemovesItselfWhileAddLogCallersGoOn()
    {
        Boot();
        // Logging is switched on so the LogError below really reaches the logger; with it off, the
        // DoesNotContain check would pass no matter what the panel did.
        Debug.unityLogger.logEnabled = true;
        GameObject panel = GameScenes.Create(typeof(DebugLogPanel));
        // One frame lets the panel start up, and by then it is expected to have destroyed its own
        // GameObject and cleared Instance.
        EngineHost.RunFrame();
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // see, so the comparison is written out.
        Assert.True(panel == null);
        Assert.Null(DebugLogPanel.Instance);
        UniLocalNotification.Initialize(); // as the title does
        // SetNotification still prints its notification line after the panel is gone, and no
        // LogText line may appear for it or for the error.
        StaminaController.Instance.SetNotification();
        Debug.LogError("after the panel");
        Assert.Contains(Output, line => line.StartsWith("[Notification] in ") && line.EndsWith("鮮度全快 / 鮮度が全回復しました"));
        Assert.DoesNotContain(Output, line => line.StartsWith("[DebugLogPanel/LogText]"));
        // Empties the schedule that SetNotification filled, so it does not carry into later tests.
        Sanukin39.AndroidLocalNotification.Scheduled.Clear();
    }

    [Fact]
    public void StatusUpRaisesEveryPartyMemberAndSaves()
    {
        GameScenes.Create(typeof(DebugStatusUp));
        Press("DebugStatusUp/STR");
        Press("DebugStatusUp/STR");
        // The button label counts presses: two presses show 2.
        Assert.Contains("[DebugStatusUp/STR/_Text] 2", Output);
        // The party is read only after Dispose, so the check covers the saved values and not just
        // the live instance.
        SaveData.Instance.Dispose();
        // Party order Alan, Eric, Fay, Dana, Cody, Bella: STR 14, 13, 11, 13, 10, 12, each +2.
        Assert.Equal(new short[] { 16, 15, 13, 15, 12, 14 }, SaveData.Instance.PartyMember.Select(m => m.BaseSTR));
    }

    [Fact]
    public void StatusUpStopsAtEachCapAndSkipsEmptySlots()
    {
        SaveData save = SaveData.Instance;
        // Emptying party slot 1 removes Eric, so his stats must stay as they were.
        save.PartyIndex[1] = -1;
        AllyData alan = save.PartyMember[0], bella = save.HaveAllys[1];
        // Each value starts one step or less below its cap, so the first press of each pair
        // reaches the cap and the second shows that it holds there.
        alan.MasteryLv[2] = 98;
        alan.HP = 995;
        alan.WP = 249;
        alan.BaseLUC = 39;
        GameScenes.Create(typeof(DebugStatusUp));
        foreach (string stat in new[] { "Sword", "HP", "WP", "LUC" })
        {
            Press("DebugStatusUp/" + stat);
            Press("DebugStatusUp/" + stat);
        }
        // Only sword mastery (index 2) moves, from 98 to its cap of 99; the neighbouring masteries
        // 1 and 10 are untouched.
        Assert.Equal(new[] { 1, 99, 10 }, alan.MasteryLv.Skip(1).Take(3).Select(v => (int)v));
        // HP 995 + 10 would be 1005 and is held at 999; WP 249 + 2 is held at 250; LUC stops at
        // 40.
        Assert.Equal((999, 250, 40), (alan.HP, (int)alan.WP, (int)alan.BaseLUC));
        // Eric left the party (sword stays 10); Bella's sword 1 and Dana's HP 105 / WP 30 rise in steps.
        Assert.Equal((10, 3), ((int)save.HaveAllys[4].MasteryLv[2], (int)bella.MasteryLv[2]));
        // Dana steps by the same amounts as Alan but has no cap in the way: HP 105 + 2 × 10 = 125
        // and WP 30 + 2 × 2 = 34.
        Assert.Equal((125, 34), (save.HaveAllys[3].HP, (int)save.HaveAllys[3].WP));
    }

    [Fact]
    public void DebugObjectGoesWithItsChildrenAsItLoads()
    {
        var menu = new GameObject("DebugMenu");
        // The object stays inactive while DebugActivate is added, so its startup runs only at
        // SetActive(true), after the child exists.
        menu.SetActive(false);
        menu.AddComponent<DebugActivate>();
        var button = new GameObject("Button");
        button.transform.SetParent(menu.transform);
        menu.SetActive(true);
        EngineHost.RunFrame();
        // Destroying the menu takes the child with it, so both compare equal to null after the
        // frame.
        Assert.True(menu == null && button == null);
    }

    [Fact]
    public void ActSampleListsSelectsAndPlaysQuickStab()
    {
        SampleController sample = Sample();
        Press("SampleController/SelectData");
        // SelectData is a SampleActElement as well, so it is left out; the remaining elements are
        // the list slots.
        Assert.Equal(new[] { "Shock Wave", "Quick Stab", "Aimed Shot" }, sample.GetComponentsInChildren<SampleActElement>().Where(e => e != sample.SelectData).Select(NameOf));
        // Slot Act1 holds the second listed act, Quick Stab, and picking it closes the list.
        Press("SampleController/ActList/Content/Act1");
        Assert.Equal("[SampleController/SelectData/Name] Quick Stab", Output.Last());
        Assert.False(Field<GameObject>(sample, "ActList").activeSelf);
        var done = 0;
        // Counts completions, so the later loop can stop on the first one.
        Field<UnityEvent>(sample, "OnCompleteAnime").AddListener(() => done++);
        Press("SampleController/StartButton");
        Assert.Contains("[Enemy/StandAnime/SkillName] Quick Stab", Output);
        // The thrust, at the act's speed 1.5, ends on the ally with the stab effect; the damage shows for 1 s.
        RunUntil(() => Printed("[SampleController/Ally/StandAnime/Damage] 1"));
        // When the thrust ends, the enemy has been reparented under the battle's ActUnitParent.
        Assert.Same(BattleController.Instance.ActUnitParent, sample.Enemys[0].transform.parent);
        Assert.NotNull(sample.Ally.StandAnime.HitEffectParent.Find("Stab(Clone)"));
        int frames = 0;
        RunUntil(() => { frames++; return done == 1; });
        // The full one-second damage wait is expected, 30 frames with two of slack, and is not
        // shortened by the act's own speed of 1.5.
        Assert.InRange(frames, 30, 32);
        Assert.Contains("[LogController/LogText] Quick Stab\n誰かに1のダメージ", Output);
    }

    [Theory]
    [InlineData(0, "ShockWave", 1f)] // Shock Wave hits all foes: the enemy's wave flies to the ally
    [InlineData(2, "Bow", 2f)]       // Aimed Shot hits one foe, at double speed
    public void EffectActFliesToTheAllyThenWaitsASecond(int slot, string effect, float speed)
    {
        SampleController sample = Sample();
        var done = false;
        Field<UnityEvent>(sample, "OnCompleteAnime").AddListener(() => done = true);
        Press("SampleController/SelectData");
        Press("SampleController/ActList/Content/Act" + slot);
        // The speed is set before Start so both the flight and the wait are scaled by it.
        sample.ChangeSpeed = speed;
        Press("SampleController/StartButton");
        // The flying effect exists as soon as Start is pressed, under the battle's EffectParent.
        Transform shot = BattleController.Instance.EffectParent.Find(effect + "(Clone)");
        Assert.NotNull(shot);
        // 0.3 s of flight, then the 1 s damage wait, both in scaled time.
        int frames = 0;
        RunUntil(() => { frames++; return Printed("[SampleController/Ally/StandAnime/Damage] 1"); });
        // At speed 2 the 9 frames of flight become 4.5, so 5 or 6 frames pass; at speed 1 it is 9
        // to 11.
        Assert.InRange(frames, 9 / speed, 9 / speed + 2);
        // The effect object is destroyed once it reaches the ally.
        Assert.True(shot == null);
        frames = 0;
        RunUntil(() => { frames++; return done; });
        // The one-second wait scales the same way: 30 frames at speed 1, 15 to 17 at speed 2.
        Assert.InRange(frames, 30 / speed, 30 / speed + 2);
    }

    // An act that targets its user is played as a single-target act: Quick Stab made so still stabs the ally.
    [Fact]
    public void SelfTargetActPlaysAsASingleTargetAct()
    {
        SampleController sample = Sample();
        Press("SampleController/SelectData");
        Press("SampleController/ActList/Content/Act1");
        // The target type is changed after the pick and before Start, so Start plays the act as a
        // self-targeting one.
        sample.SelectData.Data.Target = ActData.TargetType.Self;
        Press("SampleController/StartButton");
        // Reaching the damage line on the ally is the whole check.
        RunUntil(() => Printed("[SampleController/Ally/StandAnime/Damage] 1"));
    }

    // The act list's three slots show the acts from the scrolled offset on.
    [Fact]
    public void ScrollListRefillsItsSlotsAsTheContentScrolls()
    {
        SampleController sample = Sample();
        Press("SampleController/SelectData");
        // The PageManager's own transform is the scrolled content whose size and padding the page
        // sets.
        var content = (RectTransform)Field<ScrollAutoPageBase>(sample, "PageManager").transform;
        var layout = content.GetComponent<VerticalLayoutGroup>();
        SampleActElement[] slots = content.GetComponentsInChildren<SampleActElement>(true);
        string Shown() => string.Join(",", slots.Where(s => s.gameObject.activeSelf).Select(NameOf));
        // 4 listed acts of 110.
        Assert.Equal((440f, 0, "Shock Wave,Quick Stab,Aimed Shot"), (content.sizeDelta.y, layout.padding.top, Shown()));
        // 250 / 110 = 2.27, so two whole acts are scrolled past: the top padding becomes 2 × 110 =
        // 220 and the slots start at act 2.
        content.anchoredPosition = new Vector2(0, 250);
        // Two frames give the page time to see the new position and refill.
        EngineHost.RunFrames(2);
        Assert.Equal((220, "Aimed Shot,Arrow Rain"), (layout.padding.top, Shown()));
        // 370 / 110 = 3.36, so three acts are skipped and only the fourth remains, in the first
        // slot.
        content.anchoredPosition = new Vector2(0, 370);
        EngineHost.RunFrames(2);
        Assert.Equal("Arrow Rain", Shown());
        // Slots are reused: slot Act0 now holds Arrow Rain, and pressing it selects that act
        // rather than the first one.
        Press("SampleController/ActList/Content/Act0");
        Assert.Equal("[SampleController/SelectData/Name] Arrow Rain", Output.Last());
    }

    [Fact]
    public void HorizontalPageWidensTheContentToTheList()
    {
        var go = new GameObject("Content");
        go.SetActive(false);
        go.AddComponent<HorizontalLayoutGroup>().padding = new RectOffset { left = 5, right = 5 };
        var page = go.AddComponent<ScrollAutoPageHorizontal>();
        go.SetActive(true);
        // The count is set after activation, and the content width is sized from it.
        page.ContentsCount = 4;
        ((RectTransform)go.transform).anchoredPosition = new Vector2(-250, 0);
        EngineHost.RunFrames(2);
        // 450 is 4 × 110 plus the 5 + 5 padding, and the left padding keeps its value of 5 at this
        // position.
        Assert.Equal((450f, 5), (((RectTransform)go.transform).sizeDelta.x, go.GetComponent<HorizontalLayoutGroup>().padding.left));
    }

    // The act list moved onto a horizontal page: its slots refill from the offset along x, the padding snapped to whole acts.
    [Fact]
    public void HorizontalPageRefillsTheListAlongX()
    {
        SampleController sample = Sample();
        Press("SampleController/SelectData");
        // The slots are collected from the old content before PageManager is replaced.
        SampleActElement[] slots = Field<ScrollAutoPageBase>(sample, "PageManager").GetComponentsInChildren<SampleActElement>(true);
        var go = new GameObject("Strip");
        go.SetActive(false);
        var layout = go.AddComponent<HorizontalLayoutGroup>();
        // The field is replaced while the new page is still inactive, so its startup sees the
        // sample's list.
        GameScenes.Set(sample, "PageManager", go.AddComponent<ScrollAutoPageHorizontal>());
        go.SetActive(true);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(250, 0);
        EngineHost.RunFrames(2);
        // 250 along x skips two acts of 110, so the left padding is 220, and the slots taken from
        // the old content are refilled from act 2.
        Assert.Equal((220, "Aimed Shot,Arrow Rain"), (layout.padding.left, string.Join(",", slots.Where(s => s.gameObject.activeSelf).Select(NameOf))));
    }

    // One page: the page text and both buttons are off, and the slots past the list are hidden.
    [Fact]
    public void PageListHidesItsPageTextAndSpareSlotsOnOnePage()
    {
        Boot();
        var load = AppData.Instance.LoadCombinationDatas(new CancellationTokenSource()).GetAwaiter();
        // The load is awaited by running frames until its awaiter completes.
        RunUntil(() => load.IsCompleted);
        var list = EngineHost.CreateSceneObject("Combinations", typeof(CombinationElementController)).GetComponent<CombinationElementController>();
        GameObject element = EngineHost.CreatePrefab("Combination", typeof(Image), typeof(CombinationElement));
        CombinationElement[] three = Enumerable.Range(0, 3).Select(_ => Object.Instantiate(element, list.transform).GetComponent<CombinationElement>()).ToArray();
        // Three slots are set in place of any the controller would otherwise use.
        GameScenes.Set(list, "Elements", three);
        list.Show(AppData.Instance.CombinationDatas.Values.ToList());
        Assert.Equal((false, false, false), (Field<Text>(list, "PageText").gameObject.activeSelf, Field<Button>(list, "Back").interactable, Field<Button>(list, "Next").interactable));
        // The combinations fill only the first two of the three slots, so everything fits on one
        // page and the third slot is hidden.
        Assert.Equal(new[] { true, true, false }, three.Select(e => e.gameObject.activeSelf));
    }

    [Fact]
    public void LineGuageFillsItsTiersAndTrailsTheShadows()
    {
        LineGuage guage = Guage();
        guage.GuageImages.ForEach(tier => tier.ValueImage.fillMethod = Image.FillMethod.Horizontal);
        guage.OnShadow = true;
        // Colours are chosen by percentage: 50 of 200 is 25 %, which falls under 30 and is red;
        // 150 of 200 is 75 %, which falls under 100 and is green.
        guage.SetColorBoundaryList(new[] { new ColorBoundary(30, Color.red), new ColorBoundary(100, Color.green) });
        var completed = new List<float>();
        guage.OnComplete = completed.Add;
        // A maximum of 200 over two tiers 100 wide gives each tier 100 of the value: 50 fills tier
        // 0 halfway and leaves tier 1 empty.
        guage.Init(200, 200);
        float[] Fill(System.Func<GuageImage, Image> part) => guage.GuageImages.Select(t => part(t).fillAmount).ToArray();
        guage.SetValue(50); // damage: the value and heal shadow drop in 1 s, the damage shadow 2 s later over 2 s
        // 32 frames cover the one-second tweens plus slack, while the damage shadow's two-second
        // delay has not yet run out.
        EngineHost.RunFrames(32);
        Assert.Equal(new[] { 0.5f, 0f, 0.5f, 0f, 1f, 1f }, Fill(t => t.ValueImage).Concat(Fill(t => t.HealShadow)).Concat(Fill(t => t.DamegeShadow)));
        // OnComplete receives the target value, 50. The colour is checked on tier 1, which is
        // empty, so the colour applies to every tier and not only to the one holding the value.
        Assert.Equal((50f, Color.red), (completed[0], guage.GuageImages[1].ValueImage.color));
        // With 90 more frames (122 in all), the damage shadow's 2 s delay and 2 s drop have both
        // finished.
        EngineHost.RunFrames(90);
        Assert.Equal(new[] { 0.5f, 0f }, Fill(t => t.DamegeShadow));
        guage.SetValue(150); // heal: the heal shadow rises in 1 s, the value follows 2 s later
        EngineHost.RunFrames(32);
        Assert.Equal(new[] { 1f, 0.5f, 0.5f, 0f }, Fill(t => t.HealShadow).Concat(Fill(t => t.ValueImage)));
        // The value's two-second delay and its tween have ended by now, so tier 1 fills to 0.5 for
        // 150.
        EngineHost.RunFrames(90);
        Assert.Equal(new[] { 1f, 0.5f }, Fill(t => t.ValueImage));
        Assert.Equal(Color.green, guage.GuageImages[0].ValueImage.color);
    }

    [Fact]
    public void LineGuageCompletesOnceAndReportsZeroWithOrWithoutAnimation()
    {
        LineGuage guage = Guage();
        var (completed, zeros) = (new List<float>(), new List<float>());
        (guage.OnShadow, guage.OnComplete, guage.OnCompleteValueZero) = (true, completed.Add, zeros.Add);
        guage.Init(200, 200);
        // Going to zero with the shadow on ends two tweens, yet OnComplete is expected only once,
        // with 0.
        guage.SetValue(0); // damage to zero: the value and heal shadow tweens both end after 1 s
        EngineHost.RunFrames(32);
        // With animation off, each SetValue completes at once, so 100 and 0 are reported without
        // running any frames.
        guage.ChangedAnimation = false;
        guage.SetValue(100);
        guage.SetValue(0);
        Assert.Equal(new[] { 0f, 100f, 0f }, completed);
        // Zero is reported both after the animated drop and after the instant one, and 100 is not
        // reported here.
        Assert.Equal(new[] { 0f, 0f }, zeros);
    }

    [Fact]
    public void LineGuageColoursOnlyTheImagesItHas()
    {
        LineGuage guage = Guage();
        // Tier 0 loses both shadows and the guage loses its background, so Init and the colour
        // setters have to skip the missing images.
        guage.GuageImages[0].DamegeShadow = guage.GuageImages[0].HealShadow = guage.BGImage = null;
        guage.Init(200, 200);
        guage.DamegeShadowColor = Color.white;
        guage.HealShadowColor = Color.yellow;
        guage.BGColor = Color.red;
        // Tier 1 still takes both shadow colours, which shows that skipping tier 0's nulls does
        // not stop the rest.
        Assert.Equal((Color.white, Color.yellow), (guage.GuageImages[1].DamegeShadow.color, guage.GuageImages[1].HealShadow.color));
    }

    /// <summary>
    /// Builds a guage with two tiers, each 100 × 10, under it; the tests set the maximum and the
    /// options.
    /// </summary>
    static LineGuage Guage()
    {
        var guage = EngineHost.CreateSceneObject("HPGuage", typeof(LineGuage)).GetComponent<LineGuage>();
        guage.GuageImages = Enumerable.Range(0, 2).Select(i =>
        {
            var tier = EngineHost.CreateSceneObject("Tier" + i, typeof(GuageImage)).GetComponent<GuageImage>();
            tier.transform.SetParent(guage.transform);
            ((RectTransform)tier.transform).sizeDelta = new Vector2(100, 10);
            return tier;
        }).ToList();
        return guage;
    }

    [Fact]
    public void UnityEventBehaviourCountsEveryDelayFromStart()
    {
        var calls = new List<(string, int)>();
        int frame = 0;
        var go = new GameObject("Events");
        // Kept inactive until the events and delay lists are attached, so Awake sees them.
        go.SetActive(false);
        var events = go.AddComponent<UnityEventBehaviour>();
        // The lambda captures frame by reference, so each call records the frame current when the
        // event fires.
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
        // Awake fires here, before the loop, and so records frame 0.
        go.SetActive(true);
        for (frame = 1; frame <= 60; frame++) EngineHost.RunFrame();
        // Start fires on frame 1, and each delay counts from there: 1 frame gives frame 2, 3
        // frames give frame 4, and 1.5 s is 45 frames, giving frame 46.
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
        // Targets and colours are set before activation, and activation gives the first tab the
        // active colour.
        GameScenes.Set(group, "Targets", tabs);
        (group.ActiveColor, group.InactiveColor) = (Color.yellow, Color.black);
        go.SetActive(true);
        string Colours() => string.Join(",", tabs.Select(t => t.image.color == Color.yellow ? "on" : "off"));
        Assert.Equal("on,off,off", Colours());
        // The click is sent to the button directly; a new PointerEventData reports the left
        // button, which Button needs before it reacts.
        tabs[2].OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.Equal("off,off,on", Colours());
        go.SetActive(false);
        go.SetActive(true);
        // Activating the group again resets the selection to the first tab.
        Assert.Equal("on,off,off", Colours());
    }

    [Fact]
    public void LayoutHelpersTrimTheGridAndHoldItUpright()
    {
        var panel = new GameObject("Panel");
        ((RectTransform)panel.transform).sizeDelta = new Vector2(700, 300);
        // The panel is tilted, so a grid that follows its parent would be tilted as well.
        panel.transform.rotation = Quaternion.Euler(0, 0, 30);
        var grid = new GameObject("Grid");
        grid.SetActive(false);
        // worldPositionStays false keeps the grid's local values instead of compensating for the
        // panel's rotation.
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
        // Turning the panel again after start shows that the rotation is held every frame, and not
        // only at startup.
        EngineHost.RunFrame();
        Assert.True(grid.transform.rotation == Quaternion.identity);
    }

    // The act sample, made by type; its act list is filled.
    SampleController Sample()
    {
        Boot();
        var sample = GameScenes.Create(typeof(SampleController)).GetComponent<SampleController>();
        // Waits until the selected act's name has been written, which happens once the act data is
        // loaded.
        RunUntil(() => NameOf(sample.SelectData) != "");
        return sample;
    }

    /// <summary>
    /// Reads the private Name text that each act element displays.
    /// </summary>
    static string NameOf(SampleActElement e) => Field<Text>(e, "Name").text;
}
