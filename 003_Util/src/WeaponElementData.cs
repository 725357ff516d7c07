/// <summary>
/// Negative Index gives bare-hands data; otherwise HaveWeapon[Index].x selects from WeaponDatas.
/// </summary>
public class WeaponElementData : EquipElementData
{
    public WeaponData Data
    {
        get => Index < 0 ? WeaponData.BareHandsData :
            AppData.Instance.WeaponDatas[SaveData.Instance.HaveWeapon[Index].x];
    }
}
