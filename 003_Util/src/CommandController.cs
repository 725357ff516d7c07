/*
 * Collects each turn's battle actions into Commands, first for the player's allies one at a time
 * and then for every actionable enemy. TurnInitialize resets the list and the UI, then moves
 * SelectingIndex to the first actionable ally. SelectCommand records that ally's choice and moves
 * SelectingIndex forward, while Back moves it backward and removes the last entry. When the last
 * actionable ally has chosen, SelectCommand saves the allies' choices to SaveData unless it is
 * repeating, then calls EnemyCommand, which appends the enemy actions and passes control to
 * BattleValueController. AllNormalAttack and RepeatCommand undo any choices already made, then
 * drive SelectCommand without animation to fill in every ally at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Util.Singleton;
using Util.Integer;
using static ConstValue;

/// <summary>
/// バトル中の行動入力
/// </summary>
public class CommandController : SingletonBase<CommandController>
{
    /// <summary>
    /// 行動リスト
    /// </summary>
    public List<Act> Commands;
    /// <summary>
    /// 現在選択中の味方
    /// </summary>
    public Ally NowSelect => BattleController.Instance.Allys[SelectingIndex];
    /// <summary>
    /// 現在選択中の配列番号
    /// </summary>
    public int SelectingIndex;
    /// <summary>
    /// 最初に選択した味方の配列番号
    /// </summary>
    public int FirstIndex;
    /// <summary>
    /// ターゲットの配列番号
    /// </summary>
    public int TargetIndex;

    public CommandController()
    {
        Commands = new List<Act>();
    }

    /// <summary>
    /// ターン数のインクリメント
    /// 選択完了演出の解除 
    /// 行動リストの初期化
    /// </summary>
    public void TurnInitialize()
    {
        BattleController.Instance.BackButton.interactable = false;
        foreach (var item in BattleController.Instance.CommandParent)
        {
            item.SetActive(true);
        }
        // The repeat button can only be used when SavedCommands already holds at least one entry.
        BattleController.Instance.RepeatCommandButton.interactable = 0 < SaveData.Instance.SavedCommands.Count;
        Commands.Clear();
        Time.timeScale = 1;
        SaveData.Instance.Turn = SaveData.Instance.Turn.AddSafety(1);
        LogController.Instance.Add($"第{SaveData.Instance.Turn}ターン");
        foreach (var item in BattleController.Instance.Allys)
        {
            if (item.Data != null)
            {
                if (item.IsDead)
                {
                    item.StandStatus.Dead();
                }
                else
                {
                    item.StandStatus.CommandPhase();
                }
            }
        }
        foreach (var item in BattleController.Instance.Enemys)
        {
            if (!item.IsDead)
            {
                item.EnemyName.transform.parent.gameObject.SetActive(true);
            }
        }
        CombinationController.Instance.SetCombination();
        for (int i = 0; i < BattleController.Instance.Allys.Length; i++)
        {
            BattleController.Instance.Allys[i].DisplayBattlePower();
        }
        // Leaves SelectingIndex and FirstIndex on the first actionable ally; if no ally can act,
        // SelectingIndex ends equal to the ally count and FirstIndex keeps its previous value.
        for (SelectingIndex = 0; SelectingIndex < BattleController.Instance.Allys.Length; SelectingIndex++)
        {
            if (NowSelect.IsActionable)
            {
                NowSelect.SelectionTime();
                FirstIndex = SelectingIndex;
                break;
            }
        }
    }

    /// <summary>
    /// 行動選択時の処理
    /// </summary>
    public void SelectCommand(ActData data, bool isAnime, bool isRepeat = false)
    {
        // An action whose cost cannot be paid is ignored entirely: nothing is recorded and
        // SelectingIndex does not move.
        if (!NowSelect.IsPaymentCost(data.Cost))
        {
            return;
        }
        BattleController.Instance.BackButton.interactable = true;
        BattleController.Instance.SkillWindow.gameObject.SetActive(false);
        // Targets are stored as team and index pairs; for EnemyAll, EnemyRandom and any other type
        // the list stays empty.
        var target = new List<SerializeUnit>();
        StringBuilder log = new StringBuilder();
        log.Append($"{NowSelect.Data.Name}＞{data.Name}＞");
        switch (data.Target)
        {
            case ActData.TargetType.EnemySingle:
                log.Append(BattleController.Instance.Enemys[TargetIndex].Data.Name);
                target.Add(new SerializeUnit(Unit.TeamType.Enemy, TargetIndex));
                break;
            case ActData.TargetType.Self:
                log.Append(BattleController.Instance.Allys[SelectingIndex].Data.Name);
                target.Add(new SerializeUnit(Unit.TeamType.Ally, SelectingIndex));
                break;
            case ActData.TargetType.EnemyAll:
                log.Append("敵全体");
                break;
            case ActData.TargetType.EnemyRandom:
                log.Append("ランダム");
                break;
            default:
                log.Append("未実装");
                break;
        }
        // Each recorded choice adds exactly one log line, which Back undoes with RemoveLast.
        Commands.Add(new Act(Unit.TeamType.Ally, SelectingIndex, target, data));
        LogController.Instance.Add(log.ToString());
        if (isAnime)
        {
            NowSelect.SelectionComplete();
        }
        SelectingIndex++;
        BattleController.Instance.Enemys[TargetIndex].DisplayCursol(false, MasteryType.Enemy);
        // Skips allies that cannot act; returning here leaves the next actionable ally waiting for
        // input.
        for (; SelectingIndex < BattleController.Instance.Allys.Length; SelectingIndex++)
        {
            if (NowSelect.IsActionable)
            {
                if (isAnime)
                {
                    NowSelect.SelectionTime();
                }
                return;
            }
        }
        // Reached only when no later ally can act, so every ally action for the turn is recorded;
        // RepeatCommand passes isRepeat so the saved list it reads from is not overwritten.
        if (!isRepeat)
        {
            SaveCommand();
        }
        EnemyCommand();
    }

    /// <summary>
    /// 選択中のターゲットのカーソルを表示する
    /// </summary>
    public void TargetReset(MasteryType mastery)
    {
        // Moves TargetIndex off dead or out-of-range enemies before the cursor is shown.
        CheckTarget();
        BattleController.Instance.Enemys[TargetIndex].DisplayCursol(true, mastery);
    }

    /// <summary>
    /// ターゲット選択していた敵が倒れたときの例外処理
    /// </summary>
    public void CheckTarget()
    {
        // Advances TargetIndex recursively until it lands on a living enemy, wrapping to 0 past
        // the end; with three enemies where index 2 is dead and index 0 alive, TargetIndex 2 moves
        // to 3, wraps to 0 and stops there.
        if (BattleController.Instance.Enemys.Count <= TargetIndex)
        {
            TargetIndex = 0;
            CheckTarget();
        }
        else if (BattleController.Instance.Enemys[TargetIndex].IsDead)
        {
            TargetIndex++;
            CheckTarget();
        }
    }

    /// <summary>
    /// ターゲットの変更
    /// </summary>
    public void ChangeTarget(int index)
    {
        // A dead enemy is never taken as the target; the old cursor is hidden and the new one is
        // drawn with the current ally's weapon type.
        if (!BattleController.Instance.Enemys[index].IsDead)
        {
            BattleController.Instance.Enemys[TargetIndex].DisplayCursol(false, MasteryType.Enemy);
            TargetIndex = index;
            BattleController.Instance.Enemys[TargetIndex].DisplayCursol(true, NowSelect._AllyData.Weapon.WeaponType);
        }
    }

    /// <summary>
    /// 行動選択をひとつ戻す
    /// </summary>
    public void Back(bool isAnime)
    {
        // Commands must not be empty here, because RemoveAt on an empty list throws; the back
        // button is disabled at turn start and only enabled by SelectCommand.
        Commands.RemoveAt(Commands.Count - 1);
        if (isAnime)
        {
            NowSelect.SelectionComplete();
        }
        LogController.Instance.RemoveLast();
        // Walks back to the nearest earlier actionable ally, the one whose command was just
        // removed.
        SelectingIndex--;
        for (; 0 <= SelectingIndex; SelectingIndex--)
        {
            if (NowSelect.IsActionable)
            {
                if (isAnime)
                {
                    NowSelect.SelectionTime();
                }
                // Going back stays possible only while that ally comes after FirstIndex; with
                // FirstIndex 0, returning to ally 1 leaves the button on and returning to ally 0
                // turns it off.
                BattleController.Instance.BackButton.interactable = FirstIndex < SelectingIndex;
                return;
            }
        }
    }

    /// <summary>
    /// 味方の行動が確定したタイミングで動く、敵の行動決定処理
    /// </summary>
    public void EnemyCommand()
    {
        for (int i = 0; i < BattleController.Instance.Enemys.Count; i++)
        {
            // Hides each enemy's name panel; TurnInitialize shows it again for living enemies.
            BattleController.Instance.Enemys[i].EnemyName.transform.parent.gameObject.SetActive(false);
            if (BattleController.Instance.Enemys[i].IsActionable)
            {
                var actPercentage = ((EnemyData)BattleController.Instance.Enemys[i].Data).ActPercentage;
                int sum = 0;
                foreach (var item in actPercentage)
                {
                    sum += item;
                }
                // Weighted random pick over ActPercentage, whose entries line up with SkillDatas
                // by index; integer Random.Range excludes the upper bound, so with weights 50, 30
                // and 20 the key lies in 0 to 99, and a key of 65 fails 65 < 50, drops to 15, then
                // 15 < 30 selects index 1.
                var key = UnityEngine.Random.Range(0, sum);
                int index;
                for (index = 0; index < actPercentage.Count; index++)
                {
                    if (key < actPercentage[index])
                    {
                        break;
                    }
                    key -= actPercentage[index];
                }
                var act = BattleController.Instance.Enemys[i].SkillDatas[index];
                var target = new List<SerializeUnit>();
                // Only EnemySingle and Self get a target; EnemySingle takes whatever RandomTarget
                // returns for the enemy team, and other target types keep an empty list.
                switch (act.Target)
                {
                    case ActData.TargetType.EnemySingle:
                        target.Add(BattleController.Instance.RandomTarget(Unit.TeamType.Enemy, false));
                        break;
                    case ActData.TargetType.Self:
                        target.Add(new SerializeUnit(Unit.TeamType.Enemy, i));
                        break;
                }
                Commands.Add(new Act(Unit.TeamType.Enemy, i, target, act));
            }
        }
        BattleValueController.Instance.TurnInitialize(100);
    }

    /// <summary>
    /// すべての味方が通常攻撃を行う
    /// </summary>
    public void AllNormalAttack()
    {
        // Clears the display on the ally currently choosing, then undoes every recorded choice;
        // Back turns the back button off on reaching FirstIndex, which ends the loop.
        NowSelect.SelectionComplete();
        while (BattleController.Instance.BackButton.interactable)
        {
            Back(false);
        }
        SelectingIndex = FirstIndex;
        // SelectCommand advances SelectingIndex after each choice, so this loop only steps past
        // allies that cannot act by itself; the final choice triggers SaveCommand and
        // EnemyCommand.
        while (SelectingIndex < BattleController.Instance.Allys.Length)
        {
            if (NowSelect?.IsActionable ?? false)
            {
                SelectCommand(ActData.NormalAttack(NowSelect._AllyData.Weapon), false);
            }
            else
            {
                SelectingIndex++;
            }
        }
    }

    /// <summary>
    /// Stores ally actions so that SavedCommands[i] is ally i's action, with null for allies that
    /// did not act; if only allies 0 and 2 acted, the list becomes act0, null, act2, which works
    /// because ally commands are in ascending index order.
    /// </summary>
    public void SaveCommand()
    {
        SaveData.Instance.SavedCommands.Clear();
        foreach (var item in Commands)
        {
            if (item.CharaData.Team == Unit.TeamType.Ally)
            {
                while (SaveData.Instance.SavedCommands.Count < item.CharaData.Index)
                {
                    SaveData.Instance.SavedCommands.Add(null);
                }
                SaveData.Instance.SavedCommands.Add(item._ActData);
            }
        }
    }

    /// <summary>
    /// Undoes the current turn's choices, then replays the saved action of each actionable ally,
    /// using a normal attack wherever the saved one cannot be used.
    /// </summary>
    public void RepeatCommand()
    {
        NowSelect.SelectionComplete();
        while (BattleController.Instance.BackButton.interactable)
        {
            Back(false);
        }
        SelectingIndex = FirstIndex;
        while (SelectingIndex < BattleController.Instance.Allys.Length)
        {
            if (NowSelect?.IsActionable ?? false)
            {
                // Since && binds tighter than ||, a saved action whose Id is ActData.DiffenceId is
                // always replayed when present; any other saved action becomes a normal attack
                // when missing, null, unaffordable now, or of a mastery other than the ally's
                // current weapon type.
                SelectCommand(SelectingIndex >= SaveData.Instance.SavedCommands.Count || SaveData.Instance.SavedCommands[SelectingIndex] == null
                    || SaveData.Instance.SavedCommands[SelectingIndex].Id != ActData.DiffenceId
                    && (!NowSelect.IsPaymentCost(SaveData.Instance.SavedCommands[SelectingIndex].Cost)
                    || SaveData.Instance.SavedCommands[SelectingIndex].Mastery != NowSelect._AllyData.Weapon.WeaponType)
                    ? ActData.NormalAttack(NowSelect._AllyData.Weapon) : SaveData.Instance.SavedCommands[SelectingIndex]
                    , false, true);
            }
            else
            {
                SelectingIndex++;
            }
        }
    }
}
