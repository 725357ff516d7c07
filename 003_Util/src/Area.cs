/*
 * Runs one area entry of the map UI. Initialize switches the GameObject on when any stage in its
 * area is unlocked, shows the NEW marker from save data and registers the area name in the static
 * Names table. Select clears that marker, saving only if it was stored, then hands the area to
 * MapController. Initialize only ever activates the object, so a locked area relies on starting
 * inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// エリア1つ分のUIを制御するクラス
/// </summary>
public class Area : MonoBehaviour
{
    /// <summary>エリアid</summary>
    public short AreaId;
    /// <summary>エリア名</summary>
    public string Name;
    /// <summary>新規エリアか</summary>
    public Image IsNew;

    /// <summary>
    /// 次のエリアで表示するエリア名を保持する辞書
    /// </summary>
    public static readonly Dictionary<short, string> Names = new Dictionary<short, string>();
    
    public static void Dispose()
    {
        Names.Clear();
    }
    
    /// <summary>
    /// オブジェクト設置時に初期化を行う関数
    /// エリアの表示を編成する
    /// </summary>
    public void Initialize()
    {
        // エリア内にステージが1個でも解放されていればエリアを開放
        foreach (var stages in AppData.Instance.StageDatas.Values)
        {
            // Each value is a stage list whose first entry decides the area, so every list must be
            // non-empty.
            if (stages[0].AreaId == AreaId)
            {
                foreach (var stage in stages)
                {
                    // A stage with an empty ReleaseCondition stays clear, so it unlocks the area
                    // on its own.
                    bool isClear = true;
                    foreach (var id in stage.ReleaseCondition)
                    {
                        if (!SaveData.Instance.IsClearStage(id))
                        {
                            isClear = false;
                            break;
                        }
                    }

                    if(isClear)
                    {
                        gameObject.SetActive(true);
                        break;
                    }
                }

                if (gameObject.activeSelf)
                {
                    break;
                }
            }
        }
        
        // 「NEW!」の表示と非表示
        IsNew.enabled = SaveData.Instance.NewStageInArea.Contains(AreaId);

        // The first name registered for an id is kept; later duplicates are ignored until Dispose
        // empties the table.
        if (!Names.ContainsKey(AreaId))
        {
            Names.Add(AreaId, Name);
        }
    }
    
    public void Select()
    {
        // 「NEW!」の消去
        IsNew.enabled = false;
        if (SaveData.Instance.NewStageInArea.Contains(AreaId))
        {
            SaveData.Instance.NewStageInArea.Remove(AreaId);
            SaveData.Instance.Save();
        }

        // エリア選択処理
        MapController.Instance.AreaSelect(AreaId, Name);
    }
}
