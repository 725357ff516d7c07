/*
 * Shows one owned weapon as a list element. SetData(WeaponElementData) stores the data, shows the
 * selection frame, looks up the equipped ally in save data through the element's index, and fills
 * the icon and name. It then marks the data as shown before setting the NEW mark. SetData(int)
 * builds data from an index alone and fills only the icon and name. Select and Description pass
 * the stored data on to the status display's weapon selector.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Singleton;
using static ConstValue;
using Util.Layout.Element;

public class WeaponElement : ElementBase<WeaponElementData>
{
    #region メンバ変数群

    [SerializeField]
    protected Image Icon = null;

    [SerializeField]
    protected Text Name = null;

    [SerializeField]
    protected Sprite[] IconImages = null;

    [SerializeField]
    //武器選択用のフレーム画像
    private Image SelectFrame = null;

    [SerializeField]
    //装着キャラ項目の親
    private GameObject EquipParent = null;

    [SerializeField]
    //装着キャラテキスト
    private Text EquipAllyName = null;

    [SerializeField]
    protected Image IsNew = null;

    #endregion

    #region プロパティ

    public WeaponElementData ElementData
    {
        get;
        set;
    }

    public WeaponData Data => ElementData.Data;

    /// <summary>
    /// HaveWeapon[Index].y holds an index into HaveAllys, and a negative value means no ally, so
    /// null is returned.
    /// </summary>
    public AllyData EquipAlly
    {
        get => SaveData.Instance.HaveWeapon[ElementData.Index].y < 0 ? null :
            SaveData.Instance.HaveAllys[SaveData.Instance.HaveWeapon[ElementData.Index].y];
    }

    #endregion



    #region 外部から使われるコール関係

    public override void SetData(WeaponElementData data)
    {
        ElementData = data;

        //選択状況
        SelectFrame.enabled = data.IsSelect;

        //装着キャラ
        if (EquipAlly == null)
            EquipParent.SetActive(false);
        else
        {
            // The label is the ally's name followed by its battle power in parentheses.
            EquipAllyName.text = $"{EquipAlly.Name}({EquipAlly.BattlePower})";
            EquipParent.SetActive(true);
        }

        //テキストの変更
        SetData(Data);

        //武器を生成したことを通知(通知する前にIsNewのenabledを変更すると、通知されなくなる。)
        data.IsShowed = true;

        //NEWの表示
        IsNew.enabled = data.IsNew;
    }

    /// <summary>
    /// Fills only the icon and name; the frame, equip and NEW displays keep their previous state.
    /// The icon is IconImages[WeaponType - 1], so type 1 uses the first sprite.
    /// </summary>
    public void SetData(int index)
    {
        ElementData = new WeaponElementData { Index = index };

        //テキストの変更
        SetData(Data);
    }

    /// <summary>
    /// アイテムごとの情報を書き出す
    /// </summary>
    /// <param name="data"></param>
    private void SetData(WeaponData data)
    {
        //Iconの変更
        Icon.sprite = IconImages[(int)data.WeaponType - 1];

        //表示テキストの変更
        Name.text = data.RarityAndName;
    }

    public void Select()
        => DisplayStatus.Instance.SelectWeapon.SelectEquip(ItemType.Weapon, ElementData);

    public void Description()
        => DisplayStatus.Instance.SelectWeapon.DescriptionEquip(ElementData);

    public void Description(Text text)
        => DisplayStatus.Instance.SelectWeapon.DescriptionEquip(ElementData, text);

    public void DescriptionImage(Image image)
    {
        // Copies whatever sprite SetData last set, so call this after SetData.
        image.sprite = Icon.sprite;
    }

    #endregion
}
