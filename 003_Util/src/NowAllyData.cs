/*
 * Holds an ally's battle state on top of NowUnitData: WP, SP, combination ids, a conceived list,
 * an attack count and Grown counters. The constructors decide what carries over: a fresh start
 * from AllyData, a full copy, or a rebuild that keeps current values but drops combinations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 戦闘中データの設定クラス
/// </summary>
[Serializable]
public class NowAllyData : NowUnitData
{
    public short WP;
    public byte SP;
    public List<short> Combinations;
    public List<int> ConceivedList;
    public short AttackCount;
    public byte GrownHP;
    public byte GrownWP;
    public byte GrownSTR;
    public byte GrownDEX;
    public byte GrownAGI;
    public byte GrownVIT;
    public byte GrownWIL;
    public byte GrownLUC;
    public byte GrownMastery;

    /// <summary>
    /// Multiplies (Conceive + 100) / 100 over the combinations: Conceive 20 and 50 give 1.2 × 1.5 =
    /// 1.8, and none give 1.
    /// </summary>
    public float ConceiveBonus
    {
        get
        {
            float bonus = 1;
            foreach (var combination in Combinations)
            {
                bonus *= (AppData.Instance.CombinationDatas[combination].Conceive + 100) / 100f;
            }

            return bonus;
        }
    }

    /// <summary>
    /// Only Combinations is allocated here; ConceivedList stays null.
    /// </summary>
    public NowAllyData()
    {
        Combinations = new List<short>();
    }
    
    public NowAllyData(AllyData data) : base(data)
    {
        WP = data.WP;
        SP = data.SP;
        Combinations = new List<short>();
        ConceivedList = new List<int>();
    }

    public NowAllyData(NowAllyData data) : base(data)
    {
        WP = data.WP;
        SP = data.SP;
        // New lists keep later changes to the copy from reaching the source.
        Combinations = new List<short>(data.Combinations);
        ConceivedList = new List<int>(data.ConceivedList);
        GrownHP = data.GrownHP;
        GrownWP = data.GrownWP;
        GrownSTR = data.GrownSTR;
        GrownDEX = data.GrownDEX;
        GrownAGI = data.GrownAGI;
        GrownVIT = data.GrownVIT;
        GrownWIL = data.GrownWIL;
        GrownLUC = data.GrownLUC;
        GrownMastery = data.GrownMastery;
        AttackCount = data.AttackCount;
    }
    
    /// <summary>
    /// Current HP, WP, SP, Grown values and the conceived list come from nowData; Combinations
    /// restarts empty, and AttackCount stays 0 when isClearAttackCount is true.
    /// </summary>
    public NowAllyData(AllyData data, NowAllyData nowData, bool isClearAttackCount) : base(data)
    {
        HP = nowData.HP;
        WP = nowData.WP;
        SP = nowData.SP;
        Combinations = new List<short>();
        ConceivedList = new List<int>(nowData.ConceivedList);
        GrownHP = nowData.GrownHP;
        GrownWP = nowData.GrownWP;
        GrownSTR = nowData.GrownSTR;
        GrownDEX = nowData.GrownDEX;
        GrownAGI = nowData.GrownAGI;
        GrownVIT = nowData.GrownVIT;
        GrownWIL = nowData.GrownWIL;
        GrownLUC = nowData.GrownLUC;
        GrownMastery = nowData.GrownMastery;
        if(!isClearAttackCount)
        {
            AttackCount = nowData.AttackCount;
        }
    }
}
