/*
 * Parses one login bonus CSV row into an id, a bonus type and an amount.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ログインボーナス
/// </summary>
[System.Serializable]
public class LoginBonusData
{
    /// <summary>
    /// ログインボーナスのCSV
    /// </summary>
    public enum LoginBonusDataColumn
    {
        Id,
        Type,
        Count,
    }

    public int Id;
    public LoginBonusType Type;
    public int Count;

    /// <summary>
    /// ログインボーナス種別
    /// </summary>
    public enum LoginBonusType
    {
        /// <summary>
        /// Ticket is 1 and SP is 2. The constructor casts the parsed integer without checks, so
        /// other numbers become unnamed values.
        /// </summary>
        Ticket = 1,
        SP,
    }


    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="data"></param>
    public LoginBonusData(List<string> data)
    {
        // Columns are read by enum index, and a blank or non-numeric cell throws FormatException.
        Id = int.Parse(data[(int)LoginBonusDataColumn.Id]);
        Type = (LoginBonusType)int.Parse(data[(int)LoginBonusDataColumn.Type]);
        Count = int.Parse(data[(int)LoginBonusDataColumn.Count]);
    }
}
