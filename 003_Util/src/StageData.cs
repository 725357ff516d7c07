/*
 * Holds one stage's settings, parsed from a single CSV row whose field positions are given by
 * EpisodeColumn. The constructor parses required numbers directly, turns empty optional cells into
 * 0, and gathers the release conditions and up to five item drops into lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class StageData
{
    public const string CSVPath = "CSV/EpisodeData";

    public readonly byte AreaId;
    public readonly short StageId;

    /// <summary>
    /// Only non-empty cells of the two release condition columns are added, so the list holds zero
    /// to two ids.
    /// </summary>
    public readonly List<short> ReleaseCondition;
    public readonly short BeforeScenario;
    public readonly short AfterScenario;
    public readonly string Name;
    public readonly byte NaviId;
    public readonly string NaviText;
    public readonly byte Stamina;
    public readonly byte BattleCount;
    public readonly byte Difficulty;
    public readonly byte FirstClearTicket;
    public readonly byte FirstClearFormation;
    public readonly ConstValue.ItemType FirstClearItemType;
    public readonly short FirstClearItemId;
    public readonly List<ConstValue.ItemType> ItemType;
    public readonly List<short> ItemId;
    public readonly List<float> ItemDrop;

    public const int EndingStage = 150;

    /// <summary>
    /// The row must reach at least FirstClearItemId; cells parsed without an empty check, such as
    /// AreaId, StageId, Stamina or FirstClearItemType, make Parse throw a FormatException when
    /// empty or non-numeric.
    /// </summary>
    public StageData(List<string> row)
    {
        AreaId = byte.Parse(row[(int)EpisodeColumn.AreaId]);
        StageId = short.Parse(row[(int)EpisodeColumn.StageId]);
        ReleaseCondition = new List<short>();
        for (int i = (int)EpisodeColumn.ReleaseCondition_1; i <= (int)EpisodeColumn.ReleaseCondition_2; i++)
        {
            if (!string.IsNullOrEmpty(row[i]))
            {
                ReleaseCondition.Add(short.Parse(row[i]));
            }
        }
        // BeforeScenario, AfterScenario, NaviId, FirstClearTicket and FirstClearFormation read an
        // empty cell as 0.
        BeforeScenario = string.IsNullOrEmpty(row[(int)EpisodeColumn.BeforeScenario]) ? (short)0 : short.Parse(row[(int)EpisodeColumn.BeforeScenario]);
        AfterScenario = string.IsNullOrEmpty(row[(int)EpisodeColumn.AfterScenario]) ? (short)0 : short.Parse(row[(int)EpisodeColumn.AfterScenario]);
        Name = row[(int)EpisodeColumn.Name];
        NaviId = string.IsNullOrEmpty(row[(int)EpisodeColumn.NaviId]) ? (byte)0 : byte.Parse(row[(int)EpisodeColumn.NaviId]);
        NaviText = row[(int)EpisodeColumn.NaviText];
        Stamina = byte.Parse(row[(int)EpisodeColumn.Stamina]);
        BattleCount = byte.Parse(row[(int)EpisodeColumn.BattleCount]);
        Difficulty = byte.Parse(row[(int)EpisodeColumn.Difficulty]);
        FirstClearTicket = string.IsNullOrEmpty(row[(int)EpisodeColumn.FirstClearTicket]) ? (byte)0 : byte.Parse(row[(int)EpisodeColumn.FirstClearTicket]);
        FirstClearFormation = string.IsNullOrEmpty(row[(int)EpisodeColumn.FirstClearFormation]) ? (byte)0 : byte.Parse(row[(int)EpisodeColumn.FirstClearFormation]);
        FirstClearItemType = (ConstValue.ItemType)int.Parse(row[(int)EpisodeColumn.FirstClearItemType]);
        FirstClearItemId = short.Parse(row[(int)EpisodeColumn.FirstClearItemId]);
        ItemType = new List<ConstValue.ItemType>();
        ItemId = new List<short>();
        ItemDrop = new List<float>();
        // Visits the drop slots at columns 16, 19, 22, 25 and 28, ItemType_1 to ItemType_5; the
        // bound ItemType_5 + 3 = 31 stops after the fifth. A slot is skipped when the row is too
        // short or its type cell is empty or "0", so trailing columns may be omitted.
        for (byte i = (byte)EpisodeColumn.ItemType_1; i < (byte)EpisodeColumn.ItemType_5 + 3; i += 3)
        {
            if (i < row.Count && !string.IsNullOrEmpty(row[i]) && !row[i].Equals("0"))
            {
                ItemType.Add((ConstValue.ItemType)int.Parse(row[i]));
                // Id and drop are read only when a type is present, which keeps the three lists
                // the same length and aligned by index; both of those cells must then exist.
                ItemId.Add(short.Parse(row[i + 1]));
                // Invariant culture makes a value such as "0.5" parse the same under every device
                // locale.
                ItemDrop.Add(float.Parse(row[i + 2], System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// Order must match the CSV columns, because the constructor casts these members to row
    /// indexes; the item columns are five consecutive type, id and drop triples that the
    /// constructor steps through by 3.
    /// </summary>
    public enum EpisodeColumn
    {
        AreaId,
        StageId,
        ReleaseCondition_1,
        ReleaseCondition_2,
        BeforeScenario,
        AfterScenario,
        Name,
        NaviId,
        NaviText,
        Stamina,
        BattleCount,
        Difficulty,
        FirstClearTicket,
        FirstClearFormation,
        FirstClearItemType,
        FirstClearItemId,
        ItemType_1,
        ItemId_1,
        ItemDrop_1,
        ItemType_2,
        ItemId_2,
        ItemDrop_2,
        ItemType_3,
        ItemId_3,
        ItemDrop_3,
        ItemType_4,
        ItemId_4,
        ItemDrop_4,
        ItemType_5,
        ItemId_5,
        ItemDrop_5,
    }
}
