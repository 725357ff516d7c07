/*
 * Weapon master row built from a CSV row of strings. Column positions follow WeaponDataColumn, so
 * the enum order must match the file's columns. Shared equipment fields go to EquipData, while
 * weapon type, attack, hit and critical stay here. Each value is parsed with the short, byte or
 * sbyte Parse method, which throws on text that is not a number or is out of range, such as an
 * sbyte above 127.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponData : EquipData
{
    public enum WeaponDataColumn
    {
        Id,
        Name,
        Rarity,
        WeaponType,
        Attack,
        Weight,

        Hit,
        Critical,

        STR,
        DEX,
        AGI,
        VIT,
        WIL,
        LUC,

        Comment,
    };

    public const string CSVPath = "CSV/WeaponData";

    public readonly ConstValue.MasteryType WeaponType;
    public readonly sbyte Attack;
    public readonly sbyte Hit;
    public readonly sbyte Critical;

    /// <summary>
    /// Bare-hands weapon: id 0, every number zero, a null comment and the martial-arts type.
    /// </summary>
    WeaponData() : base(0, "素手", 0, 0, 0, 0, 0, 0, 0, 0, null)
    {
        WeaponType = ConstValue.MasteryType.MartialArts;
    }

    public WeaponData(List<string> row) : base(short.Parse(row[(int)WeaponDataColumn.Id]),
                                               row[(int)WeaponDataColumn.Name],
                                               byte.Parse(row[(int)WeaponDataColumn.Rarity]),
                                               sbyte.Parse(row[(int)WeaponDataColumn.Weight]),
                                               sbyte.Parse(row[(int)WeaponDataColumn.STR]),
                                               sbyte.Parse(row[(int)WeaponDataColumn.DEX]),
                                               sbyte.Parse(row[(int)WeaponDataColumn.AGI]),
                                               sbyte.Parse(row[(int)WeaponDataColumn.VIT]),
                                               sbyte.Parse(row[(int)WeaponDataColumn.WIL]),
                                               sbyte.Parse(row[(int)WeaponDataColumn.LUC]), row[(int)WeaponDataColumn.Comment])
    {
        // The column holds the MasteryType number, for example 2 for Sword.
        WeaponType = (ConstValue.MasteryType)int.Parse(row[(int)WeaponDataColumn.WeaponType]);
        Attack = sbyte.Parse(row[(int)WeaponDataColumn.Attack]);
        Hit = sbyte.Parse(row[(int)WeaponDataColumn.Hit]);
        Critical = sbyte.Parse(row[(int)WeaponDataColumn.Critical]);
    }

    /// <summary>
    /// Returns a new instance on every access.
    /// </summary>
    public static WeaponData BareHandsData => new WeaponData();
}
