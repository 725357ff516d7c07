/*
 * Rolls item drops for the current stage and sorts each drop into a rare or a normal list. Each
 * drop is stored as a Vector3Int made of the enemy's two coordinates and the stage's drop slot
 * index. Stage data is read through AppData and SaveData on every access.
 */
using System.Collections.Generic;
using UnityEngine;
using Util.Singleton;

[System.Serializable]
public class ItemResult
{
    /// <summary>
    /// The rarity threshold: items at rarity 4 or above count as rare.
    /// </summary>
    public const int Rare = 4;

    public List<Vector3Int> GetRare = new List<Vector3Int>();
    public List<Vector3Int> GetNormal = new List<Vector3Int>();

    public ItemResult() { }

    /// <summary>
    /// Any roll that succeeds picks one entry of enemys, so the list must not be empty.
    /// </summary>
    public void GetItem(List<Vector2Int> enemys)
    {
        int length = AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemType.Count;
        for(int i = 0; i < length; i++)
        {
            // The slot's drop chance is doubled when Difficulty is above 0 and doubled again
            // during fever. A base of 0.1 becomes 0.4 with both, and any chance of 1 or more
            // always drops.
            if(Random.Range(0f, 1f) <= AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemDrop[i] * (SaveData.Instance.Difficulty > 0 ? 2f : 1f) * (SaveData.Instance.IsNowBattleFeaver ? 2f : 1f))
            {
                var enemyIndex = enemys[Random.Range(0, enemys.Count)];
                if (AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemType[i] == ConstValue.ItemType.Ticket)
                {
                    // Ticket drops always count as rare and skip the rarity lookup.
                    GetRare.Add(new Vector3Int(enemyIndex.x, enemyIndex.y, i));
                }
                else
                {
                    EquipData item = null;
                    // ItemId[i] indexes the table that matches the slot's item type.
                    switch (AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemType[i])
                    {
                        case ConstValue.ItemType.Weapon:     item = AppData.Instance.WeaponDatas[AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemId[i]]; break;
                        case ConstValue.ItemType.Armor:      item = AppData.Instance.ArmorDatas[AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemId[i]]; break;
                        case ConstValue.ItemType.Accessory:  item = AppData.Instance.AccessoryDatas[AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemId[i]]; break;
                    }

                    (item.Rarity < Rare ? SaveData.Instance.GetItem.GetNormal : GetRare).Add(new Vector3Int(enemyIndex.x, enemyIndex.y, i));
                }
            }
        }
    }
}
