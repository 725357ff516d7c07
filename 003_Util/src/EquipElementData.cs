/// <summary>
/// Shared list-entry state for equipment; subclasses such as WeaponElementData turn Index into
/// concrete item data.
/// </summary>
public abstract class EquipElementData
{
    /// <summary>全装備一覧のインデックス</summary>
    public int Index { get; set; }
    /// <summary>選択状態</summary>
    public bool IsSelect { get; set; }
    /// <summary>新規か</summary>
    public bool IsNew { get; set; }
    /// <summary>新規表示確認済みフラグ</summary>
    public bool IsShowed { get; set; }
}
