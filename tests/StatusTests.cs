// Jobs 33-39, the status screen (_Status): roster, detail, formation, equipment, discards, combinations, tapped
// through the scene table's content and wiring.
using System;
using System.Linq;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Util.Scenes;
using Util.UI.Buttons;
using Xunit;

/// <summary>
/// Drives the _Status scene end to end through taps, presses and dialog answers, covering the party
/// roster, character detail, formation choice, equipment changes, discarding of characters and
/// equipment, and the combination list. Each test gives OpenStatus a change to SaveData. That
/// change is applied before the formation and equipment data load and before the scene switch, so
/// the screen is built from the altered save. OpenStatus then fills the shared panel fields, and
/// the helpers at the end read from those fields. Checks look at the UI's own Text and Image fields
/// and at the save returned by Reloaded, so both what is shown and the stored cross-indices are
/// verified.
/// </summary>
public class StatusTests : GameTest
{
    /// <summary>
    /// The panel fields are reassigned by every OpenStatus call, so each test sees the objects of
    /// its own freshly opened scene.
    /// </summary>
    StatusController Status;
    DisplayStatus Display;
    FormationController Formation;
    WeaponElementController Weapons;
    /// <summary>
    /// Armor and accessory pickers share the ArmorElementController type and are told apart only by
    /// which DisplayStatus member they come from.
    /// </summary>
    ArmorElementController Armors, Accessories;

    // Cody (2) and Bella (1) wait on the bench; Alan, Eric, Fay and Dana hold party slots 0-3.
    static void Bench(SaveData s) => s.PartyIndex = new[] { 0, 4, 5, 3, -1, -1 };

    // ---- 33 roster ----

    [Fact]
    public void RosterSwapsBenchAllyIntoPartyAndSaves()
    {
        OpenStatus(Bench);
        // The sum covers only the four party members: 113+121+132+119 = 485. The count covers all
        // six owned allies, party and bench together.
        Assert.Equal(("485", "6 / 100"), (Txt(Status, "SumBattlePower"), Txt(Status, "AllyCount"))); // 113+121+132+119
        Tap(Field<Image>(Status, "ChangePartyButton"));
        Tap(Icon("Cody"));
        Tap(Slot(0));
        EngineHost.RunFrames(30);
        // Swapping Cody into slot 0 changes the sum by 120-113, so 485 becomes 492.
        Assert.Equal("492", Txt(Status, "SumBattlePower")); // Alan's 113 out, Cody's 120 in
        // Both the icon's data and the slot's name text must follow the swap; one can update
        // without the other.
        Assert.Equal(("Cody", "Cody"), (Slot(0).Data.Name, Txt(Status.PartyIconParents[0], "BattlePowerAndName")));
        // The displaced Alan is added after Bella on the bench rather than taking Cody's old
        // place.
        Assert.Equal("Bella,Alan", BenchNames());
        // Slot 0 now stores HaveAllys index 2 (Cody); the other slots keep their indices from
        // Bench.
        Assert.Equal(new[] { 2, 4, 5, 3, -1, -1 }, Reloaded().PartyIndex);
    }

    // Bench Bella..Fay. Sort toggles: isOn is the ascending flag; a new key sorts descending, a second tap flips it.
    [Theory]
    [InlineData(0, 0, "Fay,Eric,Dana,Cody,Bella")]
    [InlineData(1, 1, "Fay,Eric,Cody,Dana,Bella")]
    [InlineData(1, 2, "Bella,Dana,Cody,Eric,Fay")]
    public void RosterSortsBenchByKey(int key, int taps, string order)
    {
        OpenStatus(s => s.PartyIndex = new[] { 0, -1, -1, -1, -1, -1 });
        // Each tap goes to the same toggle. With taps = 1 the new key sorts descending, and with
        // taps = 2 the second tap flips it to ascending, which is why the last two rows reverse
        // each other.
        for (int i = 0; i < taps; i++) Tap(Field<CustomToggle[]>(Status, "SortButtons")[key]);
        EngineHost.RunFrames(30);
        Assert.Equal(order, BenchNames());
    }

    [Fact]
    public void EmptyPartyOpensInPartyModeAndFillsASlot()
    {
        OpenStatus(s => s.PartyIndex = new[] { -1, -1, -1, -1, -1, -1 });
        // With no one in the party, the screen starts straight in ChangeParty, and leaving for the
        // map stays disabled until at least one slot is filled.
        Assert.Equal(StatusController.NowState.ChangeParty, Status._NowState);
        Assert.False(Field<Button>(Status, "GotoMap").interactable);
        Tap(Icon("Bella"));
        // A second bench tap neither swaps two bench allies nor replaces the first pick, so the
        // following slot tap still places Bella.
        Tap(Icon("Cody")); // bench with bench: nothing
        Tap(Slot(2));
        EngineHost.RunFrames(30);
        // Bella is HaveAllys index 1, so only slot 2 takes a non-negative value.
        Assert.Equal(new[] { -1, -1, 1, -1, -1, -1 }, SaveData.Instance.PartyIndex);
        Assert.Equal(("Bella", "113"), (Slot(2).Data.Name, Txt(Status, "SumBattlePower")));
        Assert.True(Field<Button>(Status, "GotoMap").interactable);
    }

    // Cody fills empty slot 4: his bench place goes too, so browsing the bench from Bella stays on her.
    [Fact]
    public void BenchAllyIntoEmptySlotLeavesNoEmptyBenchPlace()
    {
        OpenStatus(Bench);
        Tap(Field<Image>(Status, "ChangePartyButton"));
        Tap(Icon("Cody"));
        Tap(Slot(4));
        EngineHost.RunFrames(30);
        // Cody filled an empty slot, so nobody came back to the bench. Bella's icon is the only
        // child left, with no blank placeholder.
        Assert.Equal(1, Field<Transform>(Status, "BenchParent").childCount);
        Tap(Field<Image>(Status, "ShowStatusButton"));
        Detail(Icon("Bella"));
        // With one bench member, Next cycles back to Bella; an empty bench place would have shown
        // up here instead.
        Press("DisplayStatus/Next");
        Assert.Equal("Bella", Txt(Display, "Name"));
    }

    // ---- 34 character detail ----

    [Fact]
    public void DetailShowsAlansStatsRanksEquipmentAndSkills()
    {
        // Adds a skill to Alan and another to Bella so that the Ax skill window lists one skill of
        // Alan's own and one he lacks.
        OpenStatus(s => { s.HaveAllys[0].SkillList.Add(21); s.HaveAllys[1].SkillList.Add(22); });
        Detail(Slot(0));
        // SP keeps a leading space in its formatted text, and the exact string is compared.
        Assert.Equal(new[] { "Alan", "Axeman", "男", "Type A", " 3/3" }, new[] { "Name", "Job", "Gender", "Type", "SP" }.Select(f => Txt(Display, f)));
        // Attack is padded with a zero coloured fully transparent (#00000000), so 24 takes up the
        // width of three digits without showing the extra digit.
        Assert.Equal(new[] { "113", "110", "<color=#00000000>0</color>24" }, new[] { "BattlePower", "HP", "Attack" }.Select(f => Txt(Field<ComparisonStatus>(Display, f), "Param")));
        Assert.Equal(("Hand Axe ★1", "Cloth Robe ★1"), (Txt(Field<WeaponElement>(Display, "Weapon"), "Name"), Txt(Field<ArmorElement>(Display, "Armor"), "Name")));
        // growth 70 50 40 80 30 40 → B D E A F E; Ax mastery level 10, growth 60 → C; the steps lie at 90 and 30
        Assert.Equal("BDEAFE", string.Concat(new[] { "STR", "DEX", "AGI", "VIT", "WIL", "LUC" }.Select(f => Rank(Field<StatusGuage>(Display, f)))));
        // Index 2 of MateryLv is the Ax mastery entry that the skill window is then opened from.
        MasteryStatus ax = Field<MasteryStatus[]>(Display, "MateryLv")[2];
        Assert.Equal(("10", "C"), (Txt(ax, "Param"), Rank(ax)));
        // Checks both sides of each rank step: 90 gives S and 89 gives A, while 30 gives F and 29
        // gives G.
        Assert.Equal("SAFG", string.Concat(new[] { 90, 89, 30, 29 }.Select(g => Display.GetRankSprite(g).name)));
        // Ax skills: Cleave is Alan's own, Axe Storm only Bella's (shown greyed); no one has a Bow skill
        Tap(ax);
        // The same SkillButton objects are refilled when another mastery is pressed, so this array
        // stays valid for the checks after Mastery5.
        SkillButton[] skills = Field<SkillButton[]>(Field<SkillController>(Display, "SkillWindow"), "SkillButtons");
        Assert.Equal(("Cleave", "単 : 1", "6"), (Txt(skills[0], "WazaName"), Txt(skills[0], "Target"), Txt(skills[0], "Cost")));
        Assert.Equal(("Axe Storm", "複 : 2 ～ 3"), (Txt(skills[1], "WazaName"), Txt(skills[1], "Target")));
        CustomButton greyed = Field<CustomButton>(skills[1], "_Button");
        // Axe Storm is not Alan's, so its graphic is tinted with the button's disabled colour.
        Assert.Equal(greyed.colors.disabledColor, greyed.targetGraphic.color);
        Press("DisplayStatus/Mastery5");
        // Mastery5 has no skills anywhere in this save, so the first button shows the placeholder
        // target and cannot be pressed.
        Assert.Equal("？？？？？", Txt(skills[0], "Target"));
        Assert.False(Field<CustomButton>(skills[0], "_Button").interactable);
        Press("DisplayStatus/Help");
        Assert.True(Printed("<color=#ff6300ff>戦　力</color>：ＨＰ、ＷＰ"));
    }

    // A long press shows the detail at once (no loading overlay), half see-through over the roster.
    [Fact]
    public void LongPressShowsSimpleDetail()
    {
        OpenStatus(Bench);
        Down(Icon("Cody"), 20); // held past the long-press time
        // A long press brings the detail up with the loading scene never loaded, unlike Detail,
        // which has to Settle past the overlay.
        Assert.Equal(("Cody", true, false), (Txt(Display, "Name"), Display.gameObject.activeSelf, SceneLoaded(Scene._NowLoading)));
        Assert.Equal(0.5f, Field<Image>(Display, "BG").color.a);
    }

    // ---- 35 formation ----

    [Fact]
    public void FormationListsOwnedAndSelectionPlacesPartyAndSaves()
    {
        // Owning formation 2 makes Shield Wall the second named, selectable entry.
        OpenStatus(s => s.HaveFormation.Add(2));
        Press("StatusController/Formation");
        Settle(() => Formation.gameObject.activeSelf);
        Assert.Equal(StatusController.NowState.ChangeFormation, Status._NowState);
        FormationElement[] elements = Formation.GetComponentsInChildren<FormationElement>();
        Assert.Equal(new[] { "Line", "Shield Wall" }, elements.Select(e => Txt(e, "Name")));
        Assert.Equal("Three in front and three behind.", Txt(Formation, "Description"));
        Tap(Field<Button>(elements[1], "_Button"));
        // The equipped mark moves to the tapped element, so only one element shows IsEquip.
        Assert.Equal((false, true), (Field<Image>(elements[0], "IsEquip").enabled, Field<Image>(elements[1], "IsEquip").enabled));
        Assert.Equal("The front row draws attacks and the back row dodges.", Txt(Formation, "Description"));
        // Shield Wall: slot 1 (Alan) stands at X2 Y1, slot 2 (Eric) at X1 Y1
        DualStandArray stands = Field<DualStandArray>(Formation, "Stands");
        // Stands are indexed [X-1, Y-1]: X2 Y1 is [1,0] for Alan and X1 Y1 is [0,0] for Eric.
        Assert.Equal(("stand_1", "stand_5"), (stands[1, 0]._Image.sprite.name, stands[0, 0]._Image.sprite.name));
        // Selecting the formation persists its id at once, with no separate confirm step.
        Assert.Equal(2, Reloaded().SelectFormation);
    }

    [Fact]
    public void FormationHidesUnownedAndMarksTheSelectedSlotsStand()
    {
        OpenStatus(Bench);
        Press("StatusController/Formation");
        Settle(() => Formation.gameObject.activeSelf);
        // This save does not own formation 2, so its element shows question marks and its button
        // is disabled.
        FormationElement unowned = Formation.GetComponentsInChildren<FormationElement>()[1];
        Assert.Equal("？？？？？？？？", Txt(unowned, "Name"));
        Assert.False(Field<Button>(unowned, "_Button").interactable);
        DualStandArray stands = Field<DualStandArray>(Formation, "Stands");
        // [1,1] is X2 Y2, the stand for slot 5, hidden because Bench leaves that slot empty.
        Assert.False(stands[1, 1].gameObject.activeSelf); // slot 5 is empty
        Tap(Slot(3)); // Dana, slot 4 at X1 Y2
        // Tapping a party slot while the formation panel is open moves the target cursor onto that
        // slot's stand, here [0,1] for X1 Y2.
        Assert.True(stands[0, 1].TargetCursol.enabled);
        Press("FormationController/FadeBack");
        Settle(() => !Formation.gameObject.activeSelf);
        // FadeBack returns the state to ShowStatus and re-shows the ally list that the formation
        // panel replaced.
        Assert.Equal(StatusController.NowState.ShowStatus, Status._NowState);
        Assert.True(Status.AllyListParent.activeSelf);
    }

    // ---- 36 equipment ----

    [Fact]
    public void EquipmentTakesKnifeFromFayAndSaves()
    {
        OpenStatus();
        Detail(Slot(0));
        Press("DisplayStatus/Weapon/Change");
        Tap(Element<WeaponElement>(Weapons, "Knife ★1"));
        // The preview shows the battle power Alan would have with the Knife, 113 + 8 = 121, tinted
        // blue as a gain, before anything is confirmed.
        Assert.Equal("<color=#0000ffff>121 ▲ 8</color>", Txt(Field<ComparisonStatus>(Display, "BattlePower"), "Param"));
        Tap(Field<Button>(Weapons, "ChangeButton"));
        // The Knife already has an owner, so the confirm dialog names Fay and her battle power
        // before taking it.
        Assert.True(Printed("Knifeは\nFay(132)が装備しています\nよろしいですか？"));
        Answer(true);
        Assert.False(Weapons.gameObject.activeSelf);
        Assert.Equal(("Knife ★1", "121"), (Txt(Field<WeaponElement>(Display, "Weapon"), "Name"), Txt(Slot(0), "BattlePower")));
        SaveData save = Reloaded();
        // The link is kept from both sides: Alan's WeaponIndex points at weapon 5, and Fay (ally
        // 5) is left with -1.
        Assert.Equal((5, -1), (save.HaveAllys[0].WeaponIndex, save.HaveAllys[5].WeaponIndex));
        // Each HaveWeapon y is the owning ally's index. Weapon 0 (the Hand Axe) becomes free (-1),
        // and weapon 5 now belongs to ally 0.
        Assert.Equal(new[] { -1, 1, 2, 3, 4, 0 }, save.HaveWeapon.Select(w => w.y));
    }

    // Owned besides the start: Long Sword, Battle Axe, Dragon Spear, unequipped. Kind 1 (bare hands) keeps every kind.
    // Sort toggle 1 is attack.
    [Theory]
    [InlineData(3, 0, 0, "Battle Axe,Hand Axe")]
    [InlineData(1, 2, 0, "Dragon Spear,Battle Axe,Long Sword")]
    [InlineData(0, 0, 1, "Dragon Spear,Battle Axe,Long Sword,Hand Axe,Spear,Short Sword,Short Bow,Knife,Iron Knuckle")]
    [InlineData(0, 1, 2, "Iron Knuckle,Knife,Short Bow,Short Sword,Spear,Hand Axe")]
    public void WeaponListFiltersByKindAndStateAndSorts(int kind, int state, int attackTaps, string names)
    {
        // The three extra weapons have owner -1, so RefineEquip2 (unequipped) lists exactly them,
        // and RefineEquip1 lists only the six that start equipped.
        OpenStatus(s => s.HaveWeapon.AddRange(new[] { V(3, -1), V(4, -1), V(6, -1) }));
        Detail(Slot(0));
        Press("DisplayStatus/Weapon/Change");
        Press("DisplayStatus/SelectWeapon/Refine" + kind);
        Press("DisplayStatus/SelectWeapon/RefineEquip" + state);
        // Under kind 0 and state 0, one tap sorts all nine by attack descending; under state 1,
        // two taps flip the six equipped ones to ascending.
        for (int i = 0; i < attackTaps; i++) Tap(Field<CustomToggle[]>(Weapons, "SortButtons")[1]);
        // The rarity suffix is split off so that the expected lists hold bare names.
        Assert.Equal(names, string.Join(",", Weapons.GetComponentsInChildren<WeaponElement>().Select(e => Txt(e, "Name").Split(" ★")[0])));
    }

    // Alan wears a Bracelet (arm) in slot 0; a second arm accessory is refused for slot 1, a leg one is not.
    [Fact]
    public void SecondAccessoryOfOneTypeRefusedAndRemoveFreesIt()
    {
        OpenStatus(s =>
        {
            // y is the wearing ally, so the first Bracelet starts worn by Alan and the other two
            // are free.
            s.HaveAccessory.AddRange(new[] { V(1, 0), V(2, -1), V(1, -1) });
            s.HaveAllys[0].AccessoryIndex[0] = 0;
        });
        Detail(Slot(0));
        Press("DisplayStatus/Accessory1/Change");
        ArmorElement[] items = Accessories.GetComponentsInChildren<ArmorElement>();
        Assert.Equal(new[] { "Bracelet ★1", "Anklet ★2", "Bracelet ★1" }, items.Select(e => Txt(e, "Name")));
        // The worn Bracelet is greyed out, and so is the second Bracelet, since Alan already wears
        // an arm accessory; only the Anklet can go into slot 1.
        Assert.Equal(new[] { false, true, false }, items.Select(e => e.GetComponent<Button>().interactable));
        Tap(items[1]);
        Tap(Field<Button>(Accessories, "ChangeButton"));
        Assert.Equal("Anklet ★2", Txt(Field<ArmorElement[]>(Display, "Accessorys")[1], "Name"));
        Press("DisplayStatus/Accessory0/Change");
        Press("DisplayStatus/SelectAccessory/Remove");
        SaveData save = Reloaded();
        // Removing from slot 0 clears only that slot, and slot 1 keeps the Anklet at accessory
        // index 1.
        Assert.Equal(new[] { -1, 1 }, save.HaveAllys[0].AccessoryIndex);
        // Ownership is updated on the accessory side as well: the removed Bracelet becomes free
        // and the Anklet records ally 0.
        Assert.Equal(new[] { -1, 0, -1 }, save.HaveAccessory.Select(a => a.y));
    }

    // ---- 37 discarding characters ----

    // Cody has grown to HP 600 (battle power 222, heals 2); Bella's 113 heals 1.
    [Fact]
    public void DiscardingBenchAlliesHealsStaminaAndShiftsIndices()
    {
        OpenStatus(s => { Bench(s); s.HaveAllys[2].HP = 600; });
        // The first tap turns the toggle off, which starts picking mode and prints the discard
        // notice.
        Tap(Field<CustomToggle>(Status, "DustTogge")); // switched off: picking
        Assert.True(Printed("キャラを廃棄処分すると"));
        Tap(Icon("Cody"));
        Tap(Icon("Bella"));
        Press("StatusController/DustShoot");
        // The heals add up, 2 for Cody and 1 for Bella, so stamina would go from 100 to 103, and
        // the dialog shows this before confirming.
        Assert.True(Printed("2人のキャラを廃棄処分します\n(鮮度が100→103に回復します)\nよろしいですか？"));
        Answer(true);
        Assert.True(Printed("キャラを廃棄して鮮度が3回復しました"));
        Assert.Equal(("4 / 100", ""), (Txt(Status, "AllyCount"), BenchNames()));
        SaveData save = Reloaded();
        Assert.Equal(103, save.Stamina);
        // Removing HaveAllys entries 1 and 2 shifts the others down: Dana 3→1, Eric 4→2, Fay 5→3.
        Assert.Equal(new[] { "Alan", "Dana", "Eric", "Fay" }, save.HaveAllys.Select(a => a.Name));
        // PartyIndex is rewritten with the shifted indices: {0,4,5,3} becomes {0,2,3,1}.
        Assert.Equal(new[] { 0, 2, 3, 1, -1, -1 }, save.PartyIndex);
        // Weapons owned by the discarded allies become free, and the owners of weapons 3, 4 and 5
        // are renumbered to 1, 2 and 3.
        Assert.Equal(new[] { 0, -1, -1, 1, 2, 3 }, save.HaveWeapon.Select(w => w.y));
        // The weapon list itself is not shortened, so the survivors keep their WeaponIndex values.
        Assert.Equal(new[] { 0, 3, 4, 5 }, save.HaveAllys.Select(a => a.WeaponIndex));
    }

    [Fact]
    public void DiscardingEveryAllyIsRefusedAndNoPickCancels()
    {
        OpenStatus();
        var dust = Field<CustomToggle>(Status, "DustTogge");
        Tap(dust);
        Press("StatusController/DustShoot");
        // Shooting with nothing picked leaves the screen in ShowStatus and turns the toggle back
        // on, which cancels the round.
        Assert.Equal((StatusController.NowState.ShowStatus, true), (Status._NowState, dust.isOn));
        Tap(dust);
        for (int i = 0; i < 6; i++) Tap(Slot(i));
        Press("StatusController/DustShoot");
        Assert.True(Printed("すべてのキャラを廃棄することはできません"));
        // Picking every ally is refused before anything is removed.
        Assert.Equal(6, SaveData.Instance.HaveAllys.Count);
    }

    // Fay (slot 2) discarded from her detail: the heal stops at 200 and her slot stays a usable empty slot.
    [Fact]
    public void DiscardingShownPartyMemberCapsHealAndLeavesEmptySlot()
    {
        OpenStatus(s => s.Stamina = 199);
        Detail(Slot(2));
        Press("DisplayStatus/DustShoot");
        // The heal is capped at 200, so a save at 199 gains only 1.
        Assert.True(Printed("(鮮度が199→200に回復します)"));
        Answer(true);
        Assert.True(Printed("キャラを廃棄して鮮度が1回復しました"));
        Press("WindowManager/MessageWindow(Clone)/OKButton");
        Settle(() => !Display.gameObject.activeSelf);
        // Fay was the last HaveAllys entry, so no other index shifts and only her slot becomes -1.
        Assert.Equal(-1, SaveData.Instance.PartyIndex[2]);
        Tap(Field<Image>(Status, "ChangePartyButton"));
        Tap(Slot(0));
        Tap(Slot(2));
        EngineHost.RunFrames(30);
        // Tapping slot 0 and then the emptied slot 2 moves Alan's index 0 across and leaves -1 in
        // slot 0; the empty slot behaves like any other slot in a swap.
        Assert.Equal(new[] { -1, 4, 0, 3, 2, 1 }, SaveData.Instance.PartyIndex);
        Assert.Equal((true, "Alan"), (Slot(0).Data == null, Slot(2).Data.Name));
    }

    // ---- 38 discarding equipment ----

    [Fact]
    public void DiscardingWeaponsHealsByRarityAndShiftsOwnersAndNewMarks()
    {
        OpenStatus(s =>
        {
            // The Dragon Spear lands at weapon index 6 and the Long Sword at 7, both free.
            s.HaveWeapon.AddRange(new[] { V(6, -1), V(3, -1) });
            // Marks the Long Sword's index 7 as newly acquired, so the test can check that the
            // mark follows the shift.
            s.NewGetEquip.Add(V(2, 7));
        });
        Detail(Slot(0));
        Press("DisplayStatus/Weapon/Change");
        var dust = Field<CustomToggle>(Weapons, "DustTogge");
        Tap(dust);
        Assert.True(Printed("装備を廃棄すると"));
        Tap(Element<WeaponElement>(Weapons, "Dragon Spear ★4"));
        Tap(Element<WeaponElement>(Weapons, "Iron Knuckle ★1"));
        Tap(dust);
        // The heal rounds up per item, 4/3 → 2 and 1/3 → 1, so 100 becomes 103.
        Assert.True(Printed("2個の装備を廃棄します\n(鮮度が100→103に回復します)\nよろしいですか？")); // ceil(4/3) + ceil(1/3)
        Answer(true);
        Assert.True(Printed("装備を廃棄して鮮度が3回復しました"));
        Assert.Equal("12 / 999", Txt(Weapons, "Count"));
        SaveData save = Reloaded();
        Assert.Equal(new[] { 16, 36, 26, 1, 2, 3 }, save.HaveWeapon.Select(w => w.x));
        // Two weapons at indices below Cody's are removed, the Iron Knuckle at 1 and the Dragon
        // Spear at 6. Bella loses her weapon (-1), and the owners from Cody onward drop by one.
        Assert.Equal(new[] { 0, -1, 1, 2, 3, 4 }, save.HaveAllys.Select(a => a.WeaponIndex));
        // Only the list index y of a new-mark entry is shifted; x stays as it was.
        Assert.Equal(new[] { V(2, 5) }, save.NewGetEquip); // the Long Sword moved from 7 to 5
    }

    [Fact]
    public void DiscardingArmorShiftsOwnersAndNewMarks()
    {
        OpenStatus(s =>
        {
            // The added armor sits at index 6, after the six worn pieces.
            s.HaveArmor.Add(V(28, -1));
            s.NewGetEquip.Add(V(3, 6));
        });
        Detail(Slot(0));
        Press("DisplayStatus/Armor/Change");
        Tap(Field<CustomToggle>(Armors, "DustTogge"));
        Tap(Element<ArmorElement>(Armors, "Cloth Robe ★1"));
        Tap(Field<CustomToggle>(Armors, "DustTogge"));
        Answer(true);
        // Discarding the piece Alan wears leaves his armor slot empty, shown as dashes.
        Assert.Equal("－－－－－－－－－", Txt(Field<ArmorElement>(Display, "Armor"), "Name"));
        SaveData save = Reloaded();
        // Alan's armor index becomes -1, and every later wearer drops by one.
        Assert.Equal(new[] { -1, 0, 1, 2, 3, 4 }, save.HaveAllys.Select(a => a.ArmorIndex));
        Assert.Equal(new[] { V(3, 5) }, save.NewGetEquip);
    }

    // A round answered No leaves no picks behind: the next round counts only its own.
    [Fact]
    public void RefusedDiscardLeavesNoPicksForTheNextRound()
    {
        OpenStatus(s => s.HaveWeapon.Add(V(6, -1)));
        Detail(Slot(0));
        Press("DisplayStatus/Weapon/Change");
        var dust = Field<CustomToggle>(Weapons, "DustTogge");
        Tap(dust);
        Tap(Element<WeaponElement>(Weapons, "Dragon Spear ★4"));
        Tap(dust);
        // Answering No must clear the Dragon Spear pick; otherwise the next prompt would count two
        // items and a heal of 3.
        Answer(false);
        Tap(dust);
        Tap(Element<WeaponElement>(Weapons, "Iron Knuckle ★1"));
        Tap(dust);
        // Only the Iron Knuckle is counted in this round: ceil(1/3) = 1, so 100 becomes 101.
        Assert.True(Printed("1個の装備を廃棄します\n(鮮度が100→101に回復します)"));
    }

    // Alan wears the Bracelet at index 1; discarding the free Anklet before it leaves his stats as they were.
    [Fact]
    public void DiscardingAnAccessoryBeforeAWornOneKeepsItsWearersStats()
    {
        OpenStatus(s =>
        {
            s.HaveAccessory.AddRange(new[] { V(2, -1), V(1, 0) });
            s.HaveAllys[0].AccessoryIndex[0] = 1;
        });
        // The AllyData object is kept and read again after the discard, so the check relies on
        // HaveAllys still holding this same instance.
        AllyData alan = SaveData.Instance.HaveAllys[0];
        var worn = (alan.Diffence, alan.EquipDodge, alan.BattlePower);
        Detail(Slot(0));
        Press("DisplayStatus/Accessory1/Change");
        Tap(Field<CustomToggle>(Accessories, "DustTogge"));
        Tap(Element<ArmorElement>(Accessories, "Anklet ★2"));
        Tap(Field<CustomToggle>(Accessories, "DustTogge"));
        Answer(true);
        // The Anklet at index 0 goes, so Alan's pointer moves from 1 to 0 and still refers to the
        // Bracelet.
        Assert.Equal(0, alan.AccessoryIndex[0]);
        // Defence, dodge and battle power must all match their values from before the shift.
        Assert.Equal(worn, (alan.Diffence, alan.EquipDodge, alan.BattlePower));
    }

    // ---- 39 combination list ----

    [Fact]
    public void CombinationListPagesAndDescribesWhatThePartyCanInvoke()
    {
        OpenStatus();
        var combos = Field<CombinationElementController>(Status, "Combinations");
        // One element is reused for each page, so the same reference shows a different combination
        // after paging.
        CombinationElement shown = Field<CombinationElement[]>(combos, "Elements")[0];
        Assert.Equal(("1 / 2", "Twin Strike"), (Txt(combos, "PageText"), Txt(shown, "Name")));
        Press("StatusController/Combinations/Next");
        // Two Next presses from page 1 of 2 land on page 2, which shows that Next does not wrap on
        // the second press.
        Press("StatusController/Combinations/Next");
        Assert.Equal(("2 / 2", "Last Stand"), (Txt(combos, "PageText"), Txt(shown, "Name")));
        Assert.Equal(new Color32(255, 255, 0, 255), (Color32)shown.GetComponent<Image>().color);
        // Holding the element past the long-press time prints its description and highlights the
        // party slots of the characters named.
        PointerEventData finger = Down(shown, 20);
        Assert.True(Printed("[StatusController/Combinations/Description] 発動ターン:2～　発動率:50%\n効果:<color=#0000ffff>▲体力(10%)</color> <color=#0000ffff>▲精神力(10%)</color>\n発動キャラ:Eric,Dana,Cody"));
        // Eric, Dana and Cody sit in slots 1, 3 and 4, so only those select frames are lit.
        Assert.Equal(new[] { false, true, false, true, true, false }, Enumerable.Range(0, 6).Select(i => Slot(i).SelectFrame.enabled));
        shown.GetComponent<CustomButton>().OnPointerUp(finger);
        EngineHost.RunFrames(1);
        // Releasing the pointer and running one frame clears every highlight.
        Assert.DoesNotContain(Enumerable.Range(0, 6), i => Slot(i).SelectFrame.enabled);
    }

    // ---- the scene, its start and the taps ----

    // From the map, which has loaded the master data, FadeChangeScene opens _Status.
    void OpenStatus(Action<SaveData> save = null)
    {
        // The save change is applied after Boot and before the data loads and scene switch, so the
        // screen opens on the altered data.
        Boot();
        save?.Invoke(SaveData.Instance);
        // The token is never cancelled; it only satisfies the load signatures.
        var cancel = new CancellationTokenSource();
        AppData.Instance.LoadFormationDatas(cancel).Forget();
        AppData.Instance.LoadEquipDatas(cancel).Forget();
        // The loads run without being awaited, so frames are advanced until both the accessory and
        // formation lists have entries.
        RunUntil(() => AppData.Instance.AccessoryDatas.Count > 0 && AppData.Instance.FormationDatas.Count > 0);
        // The switch is requested first, and Arrive then runs until _Status has actually arrived.
        SceneController.Instance.FadeChangeScene(Scene._Status);
        Arrive(Scene._Status);
        (Status, Display, Formation) = (Find<StatusController>(), DisplayStatus.Instance, FormationController.Instance);
        (Weapons, Armors, Accessories) = (Display.SelectWeapon, Display.SelectArmor, Display.SelectAccessory);
    }

    // Runs until the panel's state is reached and the loading overlay has closed.
    static void Settle(Func<bool> state) => RunUntil(() => state() && !SceneLoaded(Scene._NowLoading));

    /// <summary>
    /// Opens a character's detail by tapping the icon, then waits until the panel is active and the
    /// loading overlay has closed.
    /// </summary>
    void Detail(StatusIcon icon)
    {
        Tap(icon);
        Settle(() => Display.gameObject.activeSelf);
    }

    /// <summary>
    /// Taps go to the component's GameObject, so any component on the target can be passed.
    /// </summary>
    static void Tap(Component c) => EngineHost.Tap(c.gameObject);

    /// <summary>
    /// Slots are 0-based, so Slot(0) is the first party place.
    /// </summary>
    StatusIcon Slot(int i) => Status.PartyIconParents[i]._StatusIcon;

    /// <summary>
    /// Searches party and bench icons alike. Empty slots have null Data and are skipped, and First
    /// throws if no one has the name.
    /// </summary>
    StatusIcon Icon(string name) => Status.GetComponentsInChildren<StatusIcon>().First(i => i.Data?.Name == name);

    /// <summary>
    /// Bench icons are read in sibling order, and any child without an icon or data is dropped, so
    /// an empty bench gives "".
    /// </summary>
    string BenchNames() => string.Join(",", Field<Transform>(Status, "BenchParent").Cast<Transform>()
        .Select(f => f.GetComponentInChildren<StatusIcon>()?.Data?.Name).Where(n => n != null));

    /// <summary>
    /// Matches the full Name text, rarity suffix included, such as "Knife ★1".
    /// </summary>
    static T Element<T>(Component list, string name) where T : Component => list.GetComponentsInChildren<T>().First(e => Txt(e, "Name") == name);

    /// <summary>
    /// Reads the named Text field of any panel or element.
    /// </summary>
    static string Txt(object owner, string field) => Field<Text>(owner, field).text;

    /// <summary>
    /// The rank is read from the Rank image's sprite name, such as "B" or "S".
    /// </summary>
    static string Rank(object owner) => Field<Image>(owner, "Rank").sprite.name;

    /// <summary>
    /// Builds the save's pair entries. In the equipment lists, y is the owning ally's index, or -1
    /// when no one has it.
    /// </summary>
    static Vector2Int V(int x, int y) => new Vector2Int(x, y);
}
