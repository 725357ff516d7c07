/*
 * Holds one cleared stage's saved state: a stage id, a resume flag and one treasure-chest flag per
 * chest.
 */
using System;
using UnityEngine;

/// <summary>
/// 攻略済みStageデータ
/// </summary>
[Serializable]
public class ClearStageData
{
    public ClearStageData()
    {

    }

    public ClearStageData(short stageId, int count)
    {
        StageId = stageId;
        IsClear = true;
        // Every chest flag starts false.
        IsGet = new bool[count];
    }

    public short StageId;
    /// <summary>
    /// クリア時から開始できるか
    /// </summary>
    public bool IsClear;
    /// <summary>
    /// 宝箱の取得状況
    /// </summary>
    public bool[] IsGet;
}
