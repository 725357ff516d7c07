/*
 * Holds one action: the acting unit, its target list, the ActData used, and a damage result list
 * that both constructors start empty.
 */
using System;
using System.Collections.Generic;
using static ConstValue;

/// <summary>アクション情報とその結果</summary>
[Serializable]
public class Act
{
    public SerializeUnit CharaData;
    public List<SerializeUnit> Targets;

    public List<DamageResult> Results;

    /// <summary>アクション情報</summary>
    public ActData _ActData;

    public int ConceiveId; // ソウルコンシーブC以外では-1

    public Act() { Targets = new List<SerializeUnit>(); Results = new List<DamageResult>(); }
    public Act(Unit.TeamType team, int index, List<SerializeUnit> targets, ActData actData)
    {
        CharaData = new SerializeUnit(team, index);
        Targets = targets;
        Results = new List<DamageResult>();

        _ActData = actData;

        // The parameterless constructor leaves ConceiveId at 0 instead of -1.
        ConceiveId = -1;
    }
}
