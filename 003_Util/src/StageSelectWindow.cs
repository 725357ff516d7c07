/*
 * Confirmation window for entering a stage. Initialize reads the stage entry, builds the reward
 * list and counts boss waves from the WaveData CSV. It sets stamina cost, difficulty icons, wave
 * count and clear mark, then installs an OnPress handler that pays stamina, prepares battle state
 * in SaveData, saves and moves to the battle or a pre-battle story. Update keeps the submit button
 * and message in step with stamina each frame.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Util.Scenes;
using Util.Singleton;
using Util.Sounds;
using Util.UI;

public class StageSelectWindow : QuestionWindow
{
    [SerializeField] private Text EpisodeName = null, StaminaCount = null, WaveCount = null;
    [SerializeField] private Image[] Difficulty = null;
    [SerializeField] private Text CanGetItem = null;
    [SerializeField] private Button Submit = null;
    [SerializeField] private GameObject IsClear = null;
    private short StageId;
    private int Index;
    private bool IsFirst, IsAllBoss, IsAnyBoss;
    /// <summary>
    /// A first attempt at a stage with any boss wave costs the base stamina × 1.2, rounded down:
    /// base 10 gives 12, base 7 gives 8.
    /// </summary>
    private byte Stamina =>
        IsAnyBoss && IsFirst ? (byte)Mathf.FloorToInt(AppData.Instance.StageDatas[StageId][Index].Stamina * 1.2f) : AppData.Instance.StageDatas[StageId][Index].Stamina;

    public void Initialize(short stageId, int index)
    {
        gameObject.SetActive(true);
        enabled = true;
        StageId = stageId;
        Index = index;
        EpisodeName.text = AppData.Instance.StageDatas[stageId][index].Name;
        var stringBuild = new StringBuilder();
        var clearStage = SaveData.Instance.GetClearStage(stageId);
        // No clear record counts as a first attempt, as does a record not marked cleared.
        IsFirst = clearStage != null ? !clearStage.IsClear : true;
        // 初回クリア食券
        if (0 < AppData.Instance.StageDatas[stageId][index].FirstClearTicket)
        {
            // The ticket line carries a first-clear note before the clear and a done marker after
            // it.
            stringBuild.AppendLine(string.Format("{0}×{1}枚　{2}", ConstValue.TicketName, AppData.Instance.StageDatas[stageId][index].FirstClearTicket, IsFirst ? "(初回クリア時)" : "済"));
        }
        // 初回クリア時陣形
        if (0 < AppData.Instance.StageDatas[stageId][index].FirstClearFormation)
        {
            // The formation name is hidden behind a placeholder on a first attempt unless it is
            // already owned.
            stringBuild.AppendLine(IsFirst && !SaveData.Instance.HaveFormation.Contains(AppData.Instance.StageDatas[stageId][index].FirstClearFormation) ? "？？？？？？？？" : string.Format("陣形：{0}　済",
                AppData.Instance.FormationDatas[AppData.Instance.StageDatas[stageId][index].FirstClearFormation].Name));
        }
        // 初回クリア時装備
        if (1 < (int)AppData.Instance.StageDatas[stageId][index].FirstClearItemType)
        {
            if (IsFirst)
            {
                stringBuild.AppendLine("？？？？？？？？");
            }
            else
            {
                EquipData equip = null;
                switch (AppData.Instance.StageDatas[stageId][index].FirstClearItemType)
                {
                    case ConstValue.ItemType.Weapon:
                        equip = AppData.Instance.WeaponDatas[AppData.Instance.StageDatas[stageId][index].FirstClearItemId];
                        break;
                    case ConstValue.ItemType.Armor:
                        equip = AppData.Instance.ArmorDatas[AppData.Instance.StageDatas[stageId][index].FirstClearItemId];
                        break;
                    case ConstValue.ItemType.Accessory:
                        equip = AppData.Instance.AccessoryDatas[AppData.Instance.StageDatas[stageId][index].FirstClearItemId];
                        break;
                }
                stringBuild.AppendLine(string.Format("{0}　済", equip.RarityAndName));
            }
        }
        // 敵ドロップアイテム
        for (int n = 0; n < AppData.Instance.StageDatas[stageId][index].ItemType.Count; n++)
        {
            // IsGet runs parallel to ItemType, so each drop stays hidden until that slot's item
            // has been obtained.
            if (clearStage == null || !clearStage.IsGet[n])
            {
                stringBuild.AppendLine("？？？？？？？？");
            }
            else
            {
                EquipData equip = null;
                switch (AppData.Instance.StageDatas[stageId][index].ItemType[n])
                {
                    case ConstValue.ItemType.Weapon:
                        equip = AppData.Instance.WeaponDatas[AppData.Instance.StageDatas[stageId][index].ItemId[n]];
                        break;
                    case ConstValue.ItemType.Armor:
                        equip = AppData.Instance.ArmorDatas[AppData.Instance.StageDatas[stageId][index].ItemId[n]];
                        break;
                    case ConstValue.ItemType.Accessory:
                        equip = AppData.Instance.AccessoryDatas[AppData.Instance.StageDatas[stageId][index].ItemId[n]];
                        break;
                    default:
                        // Non-equipment drop types are listed as tickets, with ItemId used as the
                        // count; continue skips the equipment line.
                        stringBuild.AppendLine(string.Format("{0}×{1}枚", ConstValue.TicketName, AppData.Instance.StageDatas[stageId][index].ItemId[n]));
                        continue;
                }
                stringBuild.AppendLine(equip.RarityAndName);
            }
        }
        // Removes the trailing newline character; a stage with nothing to get shows an empty text.
        CanGetItem.text = stringBuild.ToString().Substring(0, Mathf.Max(0, stringBuild.ToString().Length - 1));
        // Starts from the stage's total battle count and subtracts one per WaveData row with this
        // StageId and a positive IsBoss. Example: 5 battles with 2 boss rows leave 3, and
        // IsAnyBoss becomes true.
        var nonBossWaveCount = AppData.Instance.StageDatas[stageId][index].BattleCount;
        var rows = CSVUtil.SplitRow(CSVUtil.LoadCSV("CSV/WaveData"), true);
        foreach (var row in rows)
        {
            var data = new WaveData(CSVUtil.SplitColumn(row, true));
            if (data.StageId == stageId && 0 < data.IsBoss)
            {
                nonBossWaveCount--;
            }
        }
        IsAnyBoss = nonBossWaveCount < AppData.Instance.StageDatas[stageId][index].BattleCount;
        StaminaCount.text = Stamina.ToString();
        // Icons below Difficulty use the first sprite. On a first attempt at a boss stage, the
        // next icon shows the last sprite. The rest are hidden. Example: Difficulty 3 with 5 icons
        // shows icons 0–2 plain and icon 3 as boss, and hides icon 4.
        for (byte i = 0; i < Difficulty.Length; i++)
        {
            if (i < AppData.Instance.StageDatas[stageId][index].Difficulty)
            {
                Difficulty[i].enabled = true;
                Difficulty[i].sprite = Difficulty[0].sprite;
            }
            else if (i == AppData.Instance.StageDatas[stageId][index].Difficulty && IsAnyBoss && IsFirst)
            {
                Difficulty[i].enabled = true;
                Difficulty[i].sprite = Difficulty[Difficulty.Length - 1].sprite;
            }
            else
            {
                Difficulty[i].enabled = false;
            }
        }
        // A first attempt shows every wave. Later runs show only non-boss waves, and a stage with
        // none left is closed (IsAllBoss).
        if (IsFirst)
        {
            WaveCount.text = AppData.Instance.StageDatas[stageId][index].BattleCount.ToString();
            IsAllBoss = false;
        }
        else
        {
            WaveCount.text = nonBossWaveCount.ToString();
            IsAllBoss = nonBossWaveCount <= 0;
        }
        IsClear.SetActive(!IsFirst && !IsAllBoss);
        // The handler captures the stageId and index parameters. Battle state is set only when
        // stamina payment succeeds.
        OnPress = (isYes) =>
        {
            if (isYes)
            {
                if (StaminaController.Instance.PaymentStamina(Stamina))
                {
                    // Entering the ending stage stores rollback data before the battle state is
                    // overwritten.
                    if (stageId == StageData.EndingStage)
                    {
                        SaveData.Instance.SetRollBackData();
                    }
                    SaveData.Instance.StageId = stageId;
                    SaveData.Instance.StageIndex = index;
                    SaveData.Instance.IsBattling = true;
                    SaveData.Instance.NowWaveCount = 1;
                    SaveData.Instance.Turn = 0;
                    // Fever counts as active when fewer than FeaverSeconds have passed since
                    // StartFeaver by network time.
                    SaveData.Instance.IsNowBattleFeaver =
                        (AppData.Instance.NetworkTime - SaveData.Instance.StartFeaver).TotalSeconds < FeaverController.FeaverSeconds;
                    // Every entry of NewGetEquip that matches equipment already shown is removed,
                    // and the shown list is emptied, so only unseen items keep their new mark.
                    foreach (var newEquip in SaveData.Instance.ShowedNewEquip)
                    {
                        // Steps back after each removal, so back-to-back duplicates go too.
                        for (var i = 0; i < SaveData.Instance.NewGetEquip.Count; i++)
                        {
                            if (SaveData.Instance.NewGetEquip[i] == newEquip)
                            {
                                SaveData.Instance.NewGetEquip.RemoveAt(i--);
                            }
                        }
                    }
                    SaveData.Instance.ShowedNewEquip.Clear();
                    // Saved before the scene changes, so the battle setup persists.
                    SaveData.Instance.Save();
                    //戦闘前シナリオがあれば
                    if (IsFirst && 0 < AppData.Instance.StageDatas[stageId][index].BeforeScenario)
                    {
                        StoryController.OpenStory(stageId, StoryController.StoryType.Before, Scene._Battle);
                    }
                    else
                    {
                        SceneController.Instance.FadeChangeScene(Scene._Battle);
                    }
                }
            }
        };

        // An open stage the player can't afford triggers StaminaController.FullHeal with a
        // not-enough-freshness message.
        if (!IsAllBoss && SaveData.Instance.Stamina < Stamina)
        {
            StaminaController.Instance.FullHeal("<color=#ff0000>鮮度が足りません</color>");
        }
        // Called directly, so the button and message are correct before the next frame.
        Update();
    }

    private void Update()
    {
        // Stops updating once the window is hidden through zero scale, or before any stage is set;
        // Initialize switches it back on and calls Update directly.
        if (StageId == 0 || transform.localScale == Vector3.zero)
        {
            enabled = false;
        }
        else
        {
            // A closed stage takes priority over the stamina check, so its message shows even with
            // enough stamina.
            if (IsAllBoss)
            {
                Submit.interactable = false;
                Message = "<color=#ff0000>この場所にはもう入れません</color>";
            }
            else if (Stamina <= SaveData.Instance.Stamina)
            {
                Submit.interactable = true;
                Message = "この場所に入りますか？";
            }
            else
            {
                Submit.interactable = false;
                Message = "<color=#ff0000>鮮度が足りません</color>";
            }
            // The message can change length, so the layouts are marked for rebuild each frame to
            // fit it.
            foreach (var transform in LayoutGroups)
            {
                LayoutRebuilder.MarkLayoutForRebuild(transform);
            }
        }
    }
}
