/*
 * Builds an encyclopedia entry from an ally CSV row and reveals name and flavor text only for
 * allies listed in OpenDictionary; the others get the placeholder face.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 図鑑用データ
/// </summary>
public class DictionaryData
{
    public readonly short AllyId;
    public Sprite Face;
    public readonly string Name;
    public readonly string Flaver;
    public Sprite Stand;
    /// <summary>
    /// The constructor never sets Stand, so IsOpen stays false until a sprite is assigned.
    /// </summary>
    public bool IsOpen { get => Stand != null; }



    public DictionaryData(List<string> data, Sprite noHave)
    {
        AllyId = short.Parse(data[(int)AllyData.AllyDataColumn.AllyId]);
        if (SaveData.Instance.OpenDictionary.Contains(AllyId))
        {
            // 発見済み
            Name = data[(int)AllyData.AllyDataColumn.Name];
            Flaver = data[(int)AllyData.AllyDataColumn.Flaver];
        }
        else
        {
            Face = noHave;
            Name = ConstValue.Unknow;
            Flaver = "";
        }
    }
}
