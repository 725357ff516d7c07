// The battle (jobs 22-32) and the share from its result window (52), through the example's scene table: the tests tap
// the battle's buttons and foes; the numbers are worked out by hand from the CSVs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Util.Scenes;
using Util.Tasks;
using Util.UI;
using Util.UI.Buttons;
using Talvera.Ad.CYVINIX.Movie;
using Xunit;

public class BattleTests : GameTest
{
    static BattleController B => BattleController.Instance;
    static string LogText => Field<Text>(LogController.Instance, "LogText").text;
    public BattleTests() => Fresh();

    [Fact]
    public void StageFromMapOpensBattleAtItsFirstCommandTurn()
    {
        Boot();
        SaveData.Instance.HaveFormation.Add(2);
        SaveData.Instance.SelectFormation = 2; // Shield Wall: slot 1 stands at (2,1) with AGI 90%, VIT 110%
        SceneController.Instance.ChangeScene(Scene._Map);
        RunUntil(() => Find<MapController>() != null && AppData.Instance.AccessoryDatas.Count > 0);
        StageSelectWindow stage = Find<MapController>()._StageSelectWindow;
        stage.Initialize(2, 0);
        EngineHost.Tap(stage.YesButton.gameObject);
        EnterBattle();
        Assert.Equal(92, SaveData.Instance.Stamina);
        Assert.Contains("[BattleController/_WaveCount/Count] 1 / 2", Output);
        Assert.True(Printed("EnemyStand01/NameFrame/EnemyName] Slime") && Printed("EnemyStand11/NameFrame/EnemyName] Goblin"));
        Assert.Contains("[BattleController/Allys/Ally4/NameText] Cody", Output);
        Assert.Same(B.AllyStand[1, 0], B.Allys[0].StandAnime);
        Assert.Equal((5, 13), (B.Allys[0].NowData.AGI, B.Allys[0].NowData.VIT)); // Alan: (AGI 10 - weight 4) x 0.9, VIT 12 x 1.1
        Assert.StartsWith("第1ウェーブ\n第1ターン\n", LogText);
        Assert.True(B.CommandParent[0].activeSelf);
        Assert.True(Field<Animator>(B.Allys[0], "FaceAnime").GetBool("MyTurn"));
        // The one drop slot is rolled for one of the five foes of the two waves: (wave, position, slot).
        var drops = SaveData.Instance.GetItem.GetNormal.Concat(SaveData.Instance.GetItem.GetRare);
        Assert.All(drops, d => Assert.True(d.z == 0 && (d.x == 1 && d.y < 2 || d.x == 2 && d.y < 3)));
    }

    [Theory]
    [InlineData(1, 1, false, "1 / 1", "EnemyStand00/NameFrame/EnemyName] Slime")]
    [InlineData(2, 2, false, "2 / 2", "EnemyStand22/NameFrame/EnemyName] Skeleton")]
    [InlineData(150, 2, false, "2 / 2", "EnemyStand00/NameFrame/EnemyName] Demon Lord")]
    [InlineData(150, 1, true, "1 / 1", "EnemyStand12/NameFrame/EnemyName] Wolf")]
    public void WaveTakesTheStandRowOfItsEnemyCountAndSkipsBossesOnceCleared(short stage, byte wave, bool cleared, string count, string enemy)
    {
        StartBattle(stage, wave, s => { if (cleared) s.ClearStage.Add(new ClearStageData(stage, 3)); });
        Assert.Contains("[BattleController/_WaveCount/Count] " + count, Output);
        Assert.True(Printed(enemy));
        Assert.Equal(stage == 150 && wave == 2, B.transform.Find("_WaveCount/IsBoss").gameObject.activeSelf);
    }

    [Fact]
    public void CommandsChooseTargetsSkillsWithEnoughWpAndGoBack()
    {
        StartBattle(2, 1, s => s.HaveAllys[4].SkillList.AddRange(new[] { 11, 12 })); // Eric learned both sword skills
        CommandController c = CommandController.Instance;
        Press("EnemyStand11");
        Assert.True(B.Enemys[1].StandAnime.TargetCursol.enabled && !B.Enemys[0].StandAnime.TargetCursol.enabled);
        Assert.Equal(1f, B.Enemys[1].StandAnime.TargetCursol.transform.localScale.x); // axe: neutral 100
        Press("Command/Attack");
        Assert.Equal(1.5f, B.Enemys[1].StandAnime.TargetCursol.transform.localScale.x); // Eric's sword: Goblin takes 120
        B.Allys[1]._NowAllyData.WP = 4; // Eric has spent his WP down to 4
        Press("Command/Skill");
        Assert.Contains("[BattleController/SkillWindow/Skill0/WazaName] Power Slash", Output);
        Assert.Contains("[BattleController/SkillWindow/Skill1/Target] 全 : 1", Output);
        SkillButton[] buttons = Field<SkillButton[]>(B.SkillWindow, "SkillButtons");
        Press("Skill0/Info");
        Assert.Contains("[BattleController/SkillWindow/SkillDescription/Damage] ×1.50", Output);
        Assert.False(buttons[2].gameObject.activeSelf);
        Assert.Equal(Field<CustomButton>(buttons[0], "_Button").colors.disabledColor, Field<CustomButton>(buttons[0], "_Button").targetGraphic.color);
        Press("Skill0/_Button"); // costs 5 WP: refused
        Assert.Single(c.Commands);
        Press("Command/Defend");
        EngineHost.RunFrames(30);
        Assert.Contains("Eric＞防御＞Eric", LogText);
        Press("Command/BackButton");
        Assert.Equal(1, c.SelectingIndex);
        Assert.DoesNotContain("Eric＞防御", LogText);
        Press("Command/NextTarget");
        Assert.Equal(0, c.TargetIndex); // past the Goblin it wraps to the Slime
        Press("Command/Attack");
        for (int i = 2; i < 6; i++) Press("Command/Defend");
        Assert.False(B.CommandParent[0].activeSelf);
        Assert.Equal(new[] { 1, 0 }, c.Commands.Take(2).Select(a => a.Targets[0].Index));
        Assert.Equal(2, c.Commands.Count(a => a.CharaData.Team == Unit.TeamType.Enemy));
        Assert.Equal(new[] { -1, -1, -2, -2, -2, -2 }, SaveData.Instance.SavedCommands.Select(a => a.Id));
    }

    [Fact]
    public void AllAttackAsksFirstAndRepeatTurnsAdsOnToRepeatTheLastPicks()
    {
        StartBattle(2, 2, s => s.IsConfirmAllNormalAttack = true);
        Assert.False(B.RepeatCommandButton.interactable);
        Press("Command/AllAttack");
        Answer("全員がオートで通常攻撃を行います", true);
        Assert.Equal(6, CommandController.Instance.Commands.Count(a => a._ActData.Id == -1));
        Assert.Equal("Hand Axe,Short Sword,Knife,Spear,Short Bow,Iron Knuckle", string.Join(",", SaveData.Instance.SavedCommands.Select(a => a.Name)));
        Assert.True(Settle());
        Assert.True(B.RepeatCommandButton.interactable);
        Press("Command/RepeatCommandButton");
        Answer("広告表示をONにしますか？", true);
        Assert.InRange(SaveData.Instance.StageClearMovieCount, 4, 6);
        Assert.Equal(SaveData.Instance.SavedCommands.Select(a => a.Name), CommandController.Instance.Commands.Take(6).Select(a => a._ActData.Name));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FastSpeedsNeedAdsOn(bool accept)
    {
        StartBattle(1);
        Press("Speed2");
        Press("Speed8");
        Answer("4倍速・8倍速とオートBは", accept);
        Assert.Equal(accept ? 8 : 2, SaveData.Instance.BattleSpeed);
        Assert.Equal(accept, SaveData.Instance.StageClearMovieCount != 255);
        Assert.True(Field<Image[]>(B, "BattleSpeedFrames")[accept ? 3 : 1].enabled);
        Assert.Equal(1, Time.timeScale); // commands are entered at normal speed
        Press("Command/AllAttack");
        Assert.Equal(accept ? 8 : 2, Time.timeScale);
    }

    // Cody alone (bow, AGI 12 - weight 4) against the Slime (AGI 5): he goes first but for a 1% swap. His shot always lands:
    // (90 + bow hit 10 + (Hit 72 - Dodge 5) x 0.08) = 105%. Attack (STR 10 + 7) x Lv 10 / 10 = 17 against VIT 5:
    // 17 x 0.95 x 1..1.3 = 16..20, critical x1.5 = 24..31. The Slime's Bite: 8 x (100 - 5.6) / 100 x 1..1.3 = 7..9
    // (critical 11..14); on a defender x2/3 again: 5..6 (critical 7..9).
    [Fact]
    public void TurnResolvesByAgilityAndDamageFollowsTheFormulas()
    {
        StartBattle(1, 1, s => s.PartyIndex = new[] { -1, -1, -1, -1, 2, -1 });
        B.NormalAttack();
        Assert.True(Settle());
        string log = LogText;
        Assert.True(log.IndexOf("CodyのShort Bow! 対象 : Slime") < log.IndexOf("SlimeのBite! 対象 : Cody"));
        Damage(log, "Slime", 16, 20);
        int hp = 90 - Damage(log, "Cody", 7, 9);
        Assert.Contains("HP " + Util.UI.Texts.CustomText.RichBlankFill(hp, 3), Output.Last(l => l.Contains("AllyStatus11/HPText")));
        int hit = 0;
        for (int i = 0; i < 10 && hit == 0; i++, log = LogText) // defending until the Slime lands a bite
        {
            B.Diffence();
            Assert.True(Settle());
            hit = Damage(LogText.Substring(log.Length), "Cody", 5, 6);
        }
        Assert.NotEqual(0, hit);
        Assert.Equal(1, B.Allys[4]._NowAllyData.AttackCount);
    }

    // Alan alone against the Demon Lord: (power 109 x ConceivePoint 50 + WIL 8 x 0.005) / Alan's power 109 = 50 picks
    // the last ConceiveProbability row, 0.2; with no skill yet x8 and for a normal attack x1.1: 1.76, so he surely
    // learns an axe skill and uses it at once, free.
    [Fact]
    public void InspirationTeachesASkillThatIsUsedAtOnceAndKept()
    {
        StartBattle(150, 2, s => s.PartyIndex = new[] { 0, -1, -1, -1, -1, -1 });
        B.NormalAttack();
        RunUntil(() => LogText.Contains("を閃いた！"));
        int id = SaveData.Instance.HaveAllys[0].SkillList.Single();
        string name = id == 21 ? "Cleave" : "Axe Storm";
        Assert.Contains(id, new[] { 21, 22 });
        Assert.Contains($"Alanは{name}を閃いた！", LogText);
        RunUntil(() => LogText.Contains($"Alanの{name}!"));
        Assert.Equal(new[] { id }, SaveData.Instance.AllysBattleData[0].ConceivedList);
        Assert.Equal(30, B.Allys[0]._NowAllyData.WP);
    }

    // The same, with the axe skills made to target their user: the one learned is used on Alan himself.
    [Fact]
    public void InspiredSelfTargetSkillIsUsedOnItsUser()
    {
        StartBattle(150, 2, s => s.PartyIndex = new[] { 0, -1, -1, -1, -1, -1 });
        foreach (ActData act in B.ActDatas[ConstValue.MasteryType.Ax].Values) act.Target = ActData.TargetType.Self;
        B.NormalAttack();
        RunUntil(() => LogText.Contains("を閃いた！"));
        RunUntil(() => Regex.IsMatch(LogText, "Alanの(Cleave|Axe Storm)! 対象 : Alan"));
    }

    [Fact]
    public void SavedTurnIsReplayedTheSameAfterARestart()
    {
        StartBattle(1);
        B.AllNormalAttack();
        RunUntil(() => SaveData.Instance.SimulateCommands != null && !SelectableController.IsPress);
        Restart();
        List<Act> saved = SaveData.Instance.SimulateCommands;
        Boot();
        SceneController.Instance.FadeChangeScene(Scene._Battle);
        EnterBattle();
        Settle();
        Assert.DoesNotContain("ターン", LogText.Split('\n')[1]); // no new command turn: the saved one plays
        foreach (Act act in saved)
            for (int i = 0; i < act.Results.Count && act.Targets[i].Team == Unit.TeamType.Enemy; i++)
                Assert.Contains(act.Results[i].IsHit ? $"Slimeに{act.Results[i].Damage}のダメージ" : "Miss!!", LogText);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TwinStrikeNeedsBothMembersAndRaisesThem(bool withBella)
    {
        StartBattle(1, 1, s => { if (!withBella) s.PartyIndex[5] = -1; });
        Assert.Equal(withBella, LogText.Contains("AlanとBellaのTwin Strikeが発動！"));
        // +10% of base STR, at least 1: Alan 14 -> 15, Bella 12 -> 13; inspiration x1.1
        Assert.Equal(withBella ? 15 : 14, B.Allys[0].NowData.STR);
        Assert.Equal(withBella ? 1.1f : 1f, B.Allys[0]._NowAllyData.ConceiveBonus, 3);
        Assert.Equal(withBella, Field<Animator>(B.Allys[0], "FaceAnime").GetBool("StatusUpState"));
        Assert.Equal(withBella, Printed("[CombinationController/CutIns/CutIn1/Name] Bella"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WaveClearSavesTheNextWaveAndReloadsIt(bool waveWait)
    {
        StartBattle(2, 1, s => s.IsWaveWait = waveWait);
        Fight();
        Assert.Contains("[BattleController/ClearWaveWindow/text] 勝利しました 1 / 2", Output);
        SaveData s = SaveData.Instance;
        Assert.True(s.NowWaveCount == 2 && s.Turn == 0 && s.SimulateCommands == null && s.EnemysBattleData == null);
        for (int i = 0; i < 6; i++)
        {
            NowAllyData now = B.Allys[i]._NowAllyData, next = s.AllysBattleData[i];
            Assert.Equal((now.HP, now.WP, now.SP, now.GrownHP, now.GrownSTR, now.GrownMastery, 0), (next.HP, next.WP, next.SP, next.GrownHP, next.GrownSTR, next.GrownMastery, (int)next.AttackCount));
        }
        if (waveWait) Press("ClearWaveWindow/Close");
        else Assert.False(B.ClearWaveWindow.transform.Find("Close").gameObject.activeSelf); // no wait: the buttons go and the window closes by itself
        EnterBattle();
        Assert.Contains("[BattleController/_WaveCount/Count] 2 / 2", Output);
        Assert.StartsWith("第2ウェーブ\n第1ターン", LogText);
        Assert.Equal(3, B.Enemys.Count);
    }

    [Theory]
    [InlineData(255, 255, 255)]
    [InlineData(3, 2, 2)]
    [InlineData(1, 4, 6)]
    public void StageClearPaysRewardsUnlocksStagesAndEndsInTheAfterStory(int count, int min, int max)
    {
        StartBattle(1, 1, s => s.StageClearMovieCount = (byte)count);
        ItemResult drops = SaveData.Instance.GetItem;
        Fight();
        SaveData s = SaveData.Instance;
        Assert.Contains("[ResultWindow/Title] Green Field クリア！", Output);
        Assert.Equal(105 + (drops.GetRare.Any() ? 3 : 0), s.Ticket);
        Assert.True(s.IsClearStage(1) && !s.IsBattling && s.StageId == -1);
        Assert.Equal(new short[] { 2, 3 }, s.NewStageInStage.OrderBy(x => x));
        Assert.Equal(0, s.OpenStage[3]);
        Assert.Equal(new short[] { 2 }, s.OpenTips);
        Assert.Contains("Tips.2 Formations\n追加されました", MapController.LogStack);
        List<string> shown = ResultPages();
        // One wave grows each stat once at most: HP by ceil(8 x VIT / 50) = 2 for every VIT 8..12, WP by
        // ceil(1.5 x WIL / 50) = 1, the others by 1.
        foreach (Match m in shown.Select(l => Regex.Match(l, @"の(\w+)が<color=#0000ffff>(\d+)→(\d+)")).Where(m => m.Success))
            Assert.Equal(m.Groups[1].Value == "HP" ? 2 : 1, int.Parse(m.Groups[3].Value) - int.Parse(m.Groups[2].Value));
        Assert.Contains("食券×5枚を入手しました(初回獲得分)", shown);
        Assert.InRange(s.StageClearMovieCount, min, max);
        RunUntil(() => SceneLoaded(Scene._Story));
    }

    [Fact]
    public void LastWaveClearDiscardsTheAllyWithNoSpAndGrantsFirstClearRewards()
    {
        StartBattle(2, 2, s =>
        {
            Resumed(s);
            s.AllysBattleData[4].HP = 0; // Cody, HaveAllys 2
            s.AllysBattleData[4].SP = 0;
            s.AllysBattleData[0].GrownMastery = 1; // Alan's axe grew in an earlier wave
        });
        Fight();
        SaveData d = SaveData.Instance;
        Assert.Equal("Alan,Bella,Dana,Eric,Fay", string.Join(",", d.HaveAllys.Select(a => a.Name)));
        Assert.Equal(new[] { 0, 3, 4, 2, -1, 1 }, d.PartyIndex);
        Assert.Equal(new[] { 0, 1, -1, 2, 3, 4 }, d.HaveWeapon.Take(6).Select(w => w.y));
        Assert.Contains("Codyが廃棄処分になりました", MapController.LogStack);
        Assert.Contains(ResultPages(), l => l.StartsWith("Alanの斧Lvが<color=#0000ffff>10→1"));
        Assert.Contains((byte)2, d.HaveFormation);
        Assert.Contains("陣形：Shield Wallを入手しました", MapController.LogStack);
        Assert.Contains("ガチャからHanaが出るようになりました", MapController.LogStack);
        Assert.Equal(1, d.OpenStage[3]); // the second entry of stage 3 needs stage 2
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void DefeatRetriesAfterAnAdOrForStaminaOrGivesUp(int answer)
    {
        StartBattle(1, 1, s =>
        {
            s.PartyIndex = new[] { 0, -1, -1, -1, -1, -1 };
            Resumed(s);
            s.AllysBattleData[0].HP = 1;
            s.HaveAllys[0].SkillList.Add(21);
            s.AllysBattleData[0].ConceivedList.Add(21); // learned in this battle
        });
        for (int i = 0; i < 30 && Settle(); i++) B.Diffence();
        Assert.True(B.ExtinctionWindow.gameObject.activeSelf);
        Assert.Equal(2, B.Allys[0]._NowAllyData.SP);
        Output.Clear();
        Assert.True(answer != 0 || CYVINIXMovieManager.Instance.IsLoaded);
        Press("ExtinctionWindow/" + new[] { "MovieButton", "RetryStaminaButton", "GiveUpButton" }[answer]);
        SaveData s = SaveData.Instance;
        if (answer == 2)
        {
            RunUntil(() => SceneLoaded(Scene._Map));
            Assert.True(!s.IsBattling && s.StageId == -1 && s.HaveAllys[0].SP == 2);
            Assert.Empty(s.HaveAllys[0].SkillList);
            return;
        }
        EnterBattle();
        Assert.Contains("HP 110", Output.Last(l => l.Contains("AllyStatus00/HPText")));
        Assert.Equal(answer == 1 ? 50 : 100, s.Stamina);
        Assert.Equal(new[] { 21 }, s.HaveAllys[0].SkillList);
        Assert.Equal(1, s.Turn);
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(1, 1)]
    [InlineData(1, 150)]
    public void EscapeEndsTheBattleAfterAnAdOrForStamina(int answer, short stage)
    {
        StartBattle(stage, (byte)(stage == 150 ? 2 : 1));
        Press("Command/Escape");
        Assert.Equal(stage == 150, Printed("[BattleController/_EscapeWindow/text] ボス戦では退却できませんが"));
        Assert.True(answer != 0 || CYVINIXMovieManager.Instance.IsLoaded);
        Press(answer == 0 ? "_EscapeWindow/MovieButton" : "_EscapeWindow/PayStaminaButton");
        RunUntil(() => SceneLoaded(Scene._Map));
        SaveData s = SaveData.Instance;
        Assert.True(!s.IsBattling && s.StageId == -1 && s.AllysBattleData == null);
        Assert.Equal(answer == 1 ? 50 : 100, s.Stamina);
    }

    // On Hard (x2) in a fever (x2) both drop slots of stage 1 are sure: tickets (3, always rare) and the Long Sword
    // (rarity 2, normal); the Slime's HP is doubled to 80.
    [Fact]
    public void DropsArePreRolledCountedAndAddedAsEquipment()
    {
        StartBattle(1, 1, s => { s.Difficulty = 1; s.IsNowBattleFeaver = true; });
        Assert.Equal(new[] { new Vector3Int(1, 0, 0) }, SaveData.Instance.GetItem.GetRare);
        Assert.Equal(new[] { new Vector3Int(1, 0, 1) }, SaveData.Instance.GetItem.GetNormal);
        Assert.Equal(80, B.Enemys[0].NowData.HP);
        Fight();
        EngineHost.RunFrames(60);
        Assert.Contains("[BattleController/TreasureNormalText] × 1", Output);
        Assert.Contains("[BattleController/TreasureRareText] × 1", Output);
        SaveData s = SaveData.Instance;
        Assert.Equal(108, s.Ticket);
        Assert.Equal(new Vector2Int(3, -1), s.HaveWeapon.Last());
        Assert.Contains(new Vector2Int(2, 6), s.NewGetEquip);
        Assert.True(Printed("食券×3枚を入手しました") && Printed("Long Sword ★2を入手しました"));
    }

    // Both drop slots of stage 150 (the Dragon Spear, rarity 4, and tickets) fell to the Goblin, the one foe left.
    [Fact]
    public void TwoDropsOfOneFoeCountTwo()
    {
        StartBattle(150, 1, s =>
        {
            Resumed(s);
            s.GetItem.GetRare.AddRange(new[] { new Vector3Int(1, 0, 0), new Vector3Int(1, 0, 1) });
            s.EnemysBattleData = new List<NowUnitData> { null, new NowUnitData(), new NowUnitData() };
        });
        Assert.Equal(2, B.Enemys[0].DropRare);
        Fight();
        EngineHost.RunFrames(60);
        Assert.Contains("[BattleController/TreasureRareText] × 2", Output);
    }

    [Fact]
    public void ResumedWaveCountsDropsAlreadyWonAndLeavesTheRestOnLivingFoes()
    {
        StartBattle(2, 2, s =>
        {
            Resumed(s);
            s.GetItem.GetNormal.AddRange(new[] { new Vector3Int(1, 0, 0), new Vector3Int(1, 1, 0), new Vector3Int(2, 2, 0) });
            s.GetItem.GetRare.Add(new Vector3Int(2, 0, 0));
            s.EnemysBattleData = new List<NowUnitData> { new NowUnitData(), null, null }; // the Goblin is down
        });
        Assert.Contains("[BattleController/TreasureNormalText] × 2", Output);
        Assert.Contains("[BattleController/TreasureRareText] × 1", Output);
        Assert.Equal(new[] { 0, 0, 1 }, B.Enemys.Select(e => e.DropNormal));
        Assert.Equal(new[] { 0, 0, 0 }, B.Enemys.Select(e => e.DropRare));
        Assert.Equal(1, CommandController.Instance.TargetIndex);
    }

    [Fact]
    public void BattleLogKeepsWaveLogsWithinTheTextLimit()
    {
        StartBattle(1);
        LogController log = LogController.Instance;
        log.Dispose();
        string head = LogText;
        log.Add("x");
        log.WaveEnd(); // while "x" is still scrolling in: kept once
        for (int i = 0; i < 6; i++) log.Add(new string((char)('a' + i), 3000));
        RunUntil(() => LogText.Contains(new string('f', 3000)));
        // The oldest lines go until the text fits: the first wave lines, "x" and the a-line; 5 x 3000 + 4 remain.
        Assert.Equal(15004, LogText.Length);
        Assert.StartsWith("bbb", LogText);
        log.WaveEnd();
        Text window = Field<Text>(log, "LogWindowText");
        log.ShowAllLog();
        Assert.Equal(head + "\nx\n\n" + LogText, window.text);
        log.ShowWaveLog();
        Assert.Equal(LogText, window.text);
    }

    // The share button of the result window: a screenshot and the post, then 5 stamina back once a network day.
    [Fact]
    public void ShareFromTheResultWindowHealsFiveOnceADay()
    {
        StartBattle(1);
        RunUntil(() => AppData.Instance.IsCompleteNtp);
        StaminaController.Instance.PaymentStamina(10);
        Fight();
        Press("ResultWindow/TwitterButton");
        Answer("ツイートすると鮮度が5回復します\n※鮮度回復は1日1回までです", true);
        RunUntil(() => Printed("鮮度が5回復しました"));
        string png = Path.Combine(Application.persistentDataPath, "shere.png");
        Assert.Contains($"[Share: Twitter] Green Fieldをクリア！\nごはんのおかずで戦うRPG！{ConstValue.AppName}\nhttp://www.studio.example/products/games/ros/\n#{ConstValue.AppName} (image: {Application.persistentDataPath}/shere.png)", Output);
        Assert.True(File.Exists(png));
        Press("ResultWindow/TwitterButton");
        Answer(true);
        EngineHost.RunFrames(10);
        Assert.Single(Output, line => line.Contains("鮮度が5回復しました"));
        Assert.Equal((95, DateTime.Today), ((int)Reloaded().Stamina, SaveData.Instance.TweetDate));
    }

    // ---- driving the battle ----

    void Fresh()
    {
        TaskController.Instance.Dispose();
        SceneController.Instance.Dispose();
        SaveData.Instance.Dispose();
        MapController.LogStack.Clear();
    }

    // The app closes and starts again on the same save folder.
    void Restart()
    {
        EngineHost.Reset();
        GameScenes.Register();
        Fresh();
    }

    // As the stage select window leaves the save before it opens the battle.
    void StartBattle(short stage, byte wave = 1, Action<SaveData> setup = null)
    {
        Boot();
        SaveData s = SaveData.Instance;
        (s.StageId, s.StageIndex, s.IsBattling, s.NowWaveCount, s.Turn, s.IsConfirmAllNormalAttack) = (stage, 0, true, wave, 0, false);
        setup?.Invoke(s);
        SceneController.Instance.FadeChangeScene(Scene._Battle);
        EnterBattle();
    }

    // A save taken in the middle of the battle: every party member's state and the drops rolled.
    static void Resumed(SaveData s)
    {
        AppData.Instance.LoadEquipDatas(new CancellationTokenSource()).Forget();
        RunUntil(() => AppData.Instance.AccessoryDatas.Count > 0);
        s.GetItem = new ItemResult();
        s.AllysBattleData = s.PartyMember.Select(a => a == null ? null : new NowAllyData(a)).ToList();
    }

    void EnterBattle()
    {
        Arrive(Scene._Battle);
        EngineHost.RunFrames(60);
    }

    // Runs the turn out; true when the next command turn has begun.
    bool Settle()
    {
        RunUntil(() => B == null || B.CommandParent[0].activeSelf || !SaveData.Instance.IsBattling || B.ExtinctionWindow.gameObject.activeSelf
            || B.ClearWaveWindow != null && B.ClearWaveWindow.gameObject.activeSelf);
        if (!B.CommandParent[0].activeSelf) return false;
        EngineHost.RunFrames(60);
        return true;
    }

    void Fight()
    {
        for (int i = 0; i < 30 && Settle(); i++) B.AllNormalAttack();
    }

    void Answer(string message, bool yes)
    {
        Assert.Contains(message, Find<QuestionWindow>().Message);
        Answer(yes);
    }

    // Reads the result window page by page, a click each.
    static List<string> ResultPages()
    {
        var shown = new List<string>();
        for (int page = 0; page < 9 && ResultWindow.Instance != null; page++)
        {
            shown.AddRange(Field<Text>(ResultWindow.Instance, "text").text.Split('\n'));
            Press("ResultWindow/Next");
            EngineHost.RunFrame();
        }
        return shown;
    }

    // The damage the log shows dealt to the target, within the hand-worked range (x1.5 on a critical), or a miss.
    static int Damage(string log, string target, int min, int max)
    {
        Match m = Regex.Match(log, $@"(クリティカル！)?{target}に(\d+)のダメージ|対象 : {target}\nMiss!!");
        Assert.True(m.Success);
        if (!m.Groups[2].Success) return 0;
        int damage = int.Parse(m.Groups[2].Value);
        if (m.Groups[1].Success) (min, max) = ((int)(min * 1.5f), (int)(max * 1.5f) + 1);
        Assert.InRange(damage, min, max);
        return damage;
    }
}
