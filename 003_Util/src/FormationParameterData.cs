/*
 * Immutable record for one formation position, built from one parsed CSV row whose cells are
 * located by FormationParameterColumn. The constructor shifts the one-based party slot and grid
 * coordinates from the file to zero-based values and reads the target probability in invariant
 * culture, while the dodge and stat modifiers are taken as parsed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>陣形の登録フィールド</summary>
public class FormationParameterData
{
    public const string CSVPath = "CSV/FormationParameterData";
    /// <summary>陣形ID</summary>
    public readonly byte Id;

    /// <summary>味方陣</summary>
    public readonly byte PartyIndex;

    /// <summary>ターゲットになる確率(%)</summary>
    public readonly float TargetProbability;

    /// <summary>回避</summary>
    public readonly short Dodge;

    /// <summary>STR</summary>
    public readonly short STR;

    /// <summary>DEX</summary>
    public readonly short DEX;

    /// <summary>AGI</summary>
    public readonly short AGI;

    /// <summary>VIT</summary>
    public readonly short VIT;

    /// <summary>WIL</summary>
    public readonly short WIL;

    /// <summary>LUC</summary>
    public readonly short LUC;

    /// <summary>陣形インデックス</summary>
    public readonly Vector2Int Position;
    
    /// <summary>CSVからのコンストラクタ</summary>
    public FormationParameterData(List<string> row)
    {
        Id = byte.Parse(row[(int)FormationParameterColumn.Id]);
        // The CSV party slot is one-based; subtracting 1 turns it into an array index, so a cell
        // holding 1 becomes 0.
        PartyIndex = (byte)(byte.Parse(row[(int)FormationParameterColumn.PartyIndex]) - 1);
        // Invariant culture makes a decimal point such as 12.5 parse the same on devices whose
        // locale uses a comma.
        TargetProbability = float.Parse(row[(int)FormationParameterColumn.TargetProbability], System.Globalization.CultureInfo.InvariantCulture);
        Dodge = short.Parse(row[(int)FormationParameterColumn.Dodge]);
        STR = short.Parse(row[(int)FormationParameterColumn.STR]);
        DEX = short.Parse(row[(int)FormationParameterColumn.DEX]);
        AGI = short.Parse(row[(int)FormationParameterColumn.AGI]);
        VIT = short.Parse(row[(int)FormationParameterColumn.VIT]);
        WIL = short.Parse(row[(int)FormationParameterColumn.WIL]);
        LUC = short.Parse(row[(int)FormationParameterColumn.LUC]);
        // The grid cell is also shifted to zero-based: X 2 and Y 1 in the file become (1, 0).
        Position = new Vector2Int(
                              short.Parse(row[(int)FormationParameterColumn.X]) - 1
                            , short.Parse(row[(int)FormationParameterColumn.Y]) - 1);
    }

    /// <summary>CSVの列</summary>
    public enum FormationParameterColumn
    {
        /// <summary>
        /// Member order is the column order: Id reads cell 0 and Y reads cell 11, so reordering
        /// members changes which cell each field parses.
        /// </summary>
        Id,
        PartyIndex,
        TargetProbability,
        Dodge,
        STR,
        DEX,
        AGI,
        VIT,
        WIL,
        LUC,
        X,
        Y,
    }
}
