/*
 * Immutable tip entry built from one CSV row whose cells are located by TipsColumn.
 */
using System;
using System.Collections.Generic;

public class TipsData
{
    public const string CSVPath = "CSV/TipsData";
    /// <summary>ID</summary>
    public readonly short Id;

    /// <summary>タイトル</summary>
    public readonly string Title;

    /// <summary>値</summary>
    private readonly string BaseValue;

    /// <summary>開放するステージID</summary>
    public readonly short OpenStage;


    /// <summary>
    /// The &lt;UserName&gt; placeholder is replaced on every read with the current SaveData user
    /// name, so a renamed player sees the new name.
    /// </summary>
    public string Value { get => BaseValue.Replace("<UserName>", SaveData.Instance.UserName); }

    /// <summary>コンストラクタ</summary>
    public TipsData(List<string> data)
    {
        Id = short.Parse(data[(int)TipsColumn.Id]);
        Title = data[(int)TipsColumn.Title];
        BaseValue = data[(int)TipsColumn.Value];
        OpenStage = short.Parse(data[(int)TipsColumn.OpenStage]);
    }

    public enum TipsColumn
    {
        /// <summary>
        /// Order must match the CSV columns: Id is cell 0 and OpenStage is cell 3.
        /// </summary>
        Id,
        Title,
        Value,
        OpenStage
    }
}
