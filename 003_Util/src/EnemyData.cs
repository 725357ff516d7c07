/*
 * Reads one enemy row from a CSV into an EnemyData, keeping the parsed values as base stats,
 * resistances, reward values and a list of actions. The enemy's stats are its base values with no
 * modifiers, and BattlePower is worked out from them. The copy constructor makes a separate
 * instance from such a template, with its own lists and with HP doubled when Difficulty is above
 * zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyData : UnitData
{
    public enum EnemyDataColumn
    {
        Id,
        Name,
        HP,
        STR,
        DEX,
        AGI,
        VIT,
        WIL,
        LUC,
        ResistMartialArts,
        ResistSword,
        ResistAx,
        ResistSpear,
        ResistDagger,
        ResistBow,
        ConceivePoint,
        ExpPoint,
        Act1,
        Act2,
        Act3,
        Act4,
        Act5,
        Act6,
        Act7,
        Act8,
        ActPercentage1,
        ActPercentage2,
        ActPercentage3,
        ActPercentage4,
        ActPercentage5,
        ActPercentage6,
        ActPercentage7,
        ActPercentage8
    }

    public const string CSVPath = "CSV/EnemyData";
    public const string EnemyStandPath = "Common/Sprites/Enemy/Enemy_";

    /// <summary>
    /// Index 0 is always 100, and indices 1 to 6 hold the six weapon resist columns in enum order.
    /// </summary>
    public List<int> Resist;
    public int ConceivePoint;
    /// <summary>
    /// Holds the CSV value divided by 100, so a cell of 250 gives 2.5.
    /// </summary>
    public float ExpPoint;
    /// <summary>
    /// Kept parallel to SkillList: entry i is the weight for skill i.
    /// </summary>
    public readonly List<int> ActPercentage = new List<int>();

    public override int STR { get => BaseSTR; }
    public override int DEX { get => BaseDEX; }
    public override int AGI { get => BaseAGI; }
    public override int VIT { get => BaseVIT; }
    public override int WIL { get => BaseWIL; }
    public override int LUC { get => BaseLUC; }
    /// <summary>
    /// Takes a fifth of HP plus the six stats, floors it and caps it at 999. For example, HP 100
    /// with every stat at 10 gives 20 + 60 = 80.
    /// </summary>
    public override int BattlePower { get => Mathf.Min(999, Mathf.FloorToInt(HP / 5f + STR + AGI + DEX + VIT + WIL + LUC)); }

    public EnemyData() { }

    /// <summary>
    /// Each numeric cell goes through Parse, so an empty or non-numeric cell throws a
    /// FormatException; unused action slots still need a number such as 0.
    /// </summary>
    public EnemyData(List<string> data)
    {
        Id = short.Parse(data[(int)EnemyDataColumn.Id]);
        Name = data[(int)EnemyDataColumn.Name];
        HP = int.Parse(data[(int)EnemyDataColumn.HP]);
        BaseSTR = short.Parse(data[(int)EnemyDataColumn.STR]);
        BaseDEX = short.Parse(data[(int)EnemyDataColumn.DEX]);
        BaseAGI = short.Parse(data[(int)EnemyDataColumn.AGI]);
        BaseVIT = short.Parse(data[(int)EnemyDataColumn.VIT]);
        BaseWIL = short.Parse(data[(int)EnemyDataColumn.WIL]);
        BaseLUC = short.Parse(data[(int)EnemyDataColumn.LUC]);
        Resist = new List<int>();
        // This fixed 100 fills slot 0 ahead of the weapon-type resists.
        Resist.Add(100);
        for (var i = EnemyDataColumn.ResistMartialArts; i <= EnemyDataColumn.ResistBow; i++)
        {
            Resist.Add(int.Parse(data[(int)i]));
        }
        ConceivePoint = int.Parse(data[(int)EnemyDataColumn.ConceivePoint]);
        ExpPoint = int.Parse(data[(int)EnemyDataColumn.ExpPoint]) / 100f;
        // Reads the eight Act/ActPercentage column pairs together by offset from Act1 and
        // ActPercentage1.
        for(var i = 0; i < 8; i++)
        {
            var act = int.Parse(data[(int)(EnemyDataColumn.Act1 + i)]);
            var p = int.Parse(data[(int)(EnemyDataColumn.ActPercentage1 + i)]);
            // A pair is kept only when both the skill id and its weight are positive, which keeps
            // the two lists the same length.
            if(0 < act && 0 < p)
            {
                SkillList.Add(act);
                ActPercentage.Add(p);
            }
        }
    }

    public EnemyData(EnemyData data)
    {
        Id = data.Id;
        Name = data.Name;
        Stand = data.Stand;
        // New lists are made, so changes to this instance's lists leave the source unchanged.
        Resist = new List<int>(data.Resist);
        ConceivePoint = data.ConceivePoint;
        ExpPoint = data.ExpPoint;
        SkillList = new List<int>(data.SkillList);
        ActPercentage = new List<int>(data.ActPercentage);
        // Doubles whatever HP the source holds: a source with 300 HP becomes 600 when Difficulty
        // is above 0.
        HP = SaveData.Instance.Difficulty > 0 ? data.HP * 2 : data.HP;
        BaseSTR = data.BaseSTR;
        BaseDEX = data.BaseDEX;
        BaseAGI = data.BaseAGI;
        BaseVIT = data.BaseVIT;
        BaseWIL = data.BaseWIL;
        BaseLUC = data.BaseLUC;
    }
}
