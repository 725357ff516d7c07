/*
 * Resolves which armor or accessory definition an equipment entry stands for, mapping its Index
 * through the player's owned-item list into the app's master data tables.
 */
using Util.Singleton;
using static ConstValue;

public class ArmorElementData : EquipElementData
{
    public ItemType Type { get; set; }
    public bool Interactable { get; set; }

    public ArmorData Data
    {
        get
        {
            // A negative Index yields the naked placeholder without touching save data.
            if (Index < 0)
            {
                return ArmorData.NakedData;
            }
            else
            {
                switch (Type)
                {
                    case ItemType.Armor: return AppData.Instance.ArmorDatas[SaveData.Instance.HaveArmor[Index].x];
                    case ItemType.Accessory: return AppData.Instance.AccessoryDatas[SaveData.Instance.HaveAccessory[Index].x];
                }
                return null;
            }
        }
    }
}
