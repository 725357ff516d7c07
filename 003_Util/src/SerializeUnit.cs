/*
 * Stores a unit as a team and an index instead of a reference; Value looks it up in
 * BattleController's ally or enemy list each time it is read.
 */
using UnityEngine;

using Util.Singleton;

/// <summary>
/// Unitをシリアライズするためのクラス
/// </summary>
[System.Serializable]
public class SerializeUnit
{
    public Unit.TeamType Team;  // ユニットのチーム
    public int Index;           // ユニットのインデックス

    public SerializeUnit() { }

    public SerializeUnit(Unit.TeamType team, int index)
    {
        Team = team;
        Index = index;
    }

    /// <summary>
    /// Unitを取得
    /// </summary>
    public virtual Unit Value
    {
        get
        {
            // Any team other than Ally resolves to Enemys.
            if (Team == Unit.TeamType.Ally)
            {
                return BattleController.Instance.Allys[Index];
            }
            else
            {
                return BattleController.Instance.Enemys[Index];
            }
        }
    }
}
