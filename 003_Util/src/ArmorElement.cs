/*
 * Displays one owned armor or accessory entry in a scrollable list: icon, name text, selection
 * frame, the ally wearing it and a new-item mark. SetData(ArmorElementData) fills the view from
 * element data and marks it as shown. Select and the Description methods pass the element to the
 * armor or accessory picker on DisplayStatus, chosen by item type. ElementData must be set before
 * any of them is called.
 */
using UnityEngine;
using UnityEngine.UI;
using static ConstValue;
using Util.Coroutines;
using Util.Layout.Element;
using Util.Singleton;

public class ArmorElement : ElementBase<ArmorElementData>
{
  [SerializeField]
  protected Image Icon;
  [SerializeField]
  protected Text Name;
  [SerializeField]
  protected Sprite[] IconImages;
  [SerializeField]
  private Image SelectFrame;
  [SerializeField]
  private GameObject EquipParent;
  [SerializeField]
  private Text EquipAllyName;
  public ArmorElementData ElementData;
  [SerializeField]
  protected Image IsNew;

  public ArmorData Data => ElementData.Data;

  private Button _Button;
  /// <summary>
  /// Fetches the Button component on first access and caches it. Unity's bool check on the cached
  /// field also refetches it if the component was destroyed.
  /// </summary>
  private Button Button => _Button ? _Button : _Button = GetComponent<Button>();

  public AllyData EquipAlly
  {
    get
    {
      switch (this.ElementData.Type)
      {
        case ItemType.Armor:
          // Each owned entry is a Vector2Int whose y is the wearer's index in HaveAllys, and a
          // negative y means no wearer. For example, HaveArmor[3] = (x, 2) returns HaveAllys[2],
          // while (x, -1) returns null. Types other than Armor and Accessory also return null.
          return 0 <= SaveData.Instance.HaveArmor[this.ElementData.Index].y
            ? SaveData.Instance.HaveAllys[SaveData.Instance.HaveArmor[this.ElementData.Index].y]
            : null;
        case ItemType.Accessory:
          return 0 <= SaveData.Instance.HaveAccessory[this.ElementData.Index].y
            ? SaveData.Instance.HaveAllys[SaveData.Instance.HaveAccessory[this.ElementData.Index].y]
            : null;
      }
      return null;
    }
  }

  public override void SetData(ArmorElementData data)
  {
    this.ElementData = data;
    this.SelectFrame.enabled = data.IsSelect;
    // With no wearer the equip label is hidden. Otherwise it shows the wearer's name and battle
    // power, such as "Name(1200)".
    if (this.EquipAlly == null)
    {
      this.EquipParent.SetActive(false);
    }
    else
    {
      this.EquipAllyName.text = $"{this.EquipAlly.Name}({this.EquipAlly.BattlePower})";
      this.EquipParent.SetActive(true);
    }

    // Only accessories take their clickability from Interactable. Armor leaves the button as it
    // was.
    if(data.Type == ItemType.Accessory)
      this.Button.interactable = data.Interactable;

    // The private overload reads Data through ElementData, so it must run after the assignment
    // above.
    this.SetData(this.Data);
    data.IsShowed = true;
    IsNew.enabled = data.IsNew;
  }

  public void SetData(int index, ItemType type)
  {
    // Fresh data built from only an index and a type, so selection, new and interactable flags
    // keep their defaults. The button is enabled only when the item id is positive.
    this.ElementData = new ArmorElementData() {Index = index, Type = type};
    this.SetData(this.Data);
    this.Button.enabled = 0 < Data.Id;
  }

  /// <summary>装備情報をセットする</summary>
  /// <param name="data">装備データ</param>
  private void SetData(ArmorData data)
  {
    // Item types start at 1: type 1 uses IconImages[0]. A type of 0, or one beyond the array
    // length, throws.
    this.Icon.sprite = this.IconImages[data.Type - 1];
    this.Name.text = data.RarityAndName;
  }

  /// <summary>選択する</summary>
  public void Select()
  {
    switch (this.ElementData.Type)
    {
      case ItemType.Armor:
        DisplayStatus.Instance.SelectArmor.SelectEquip(this.ElementData.Type, this.ElementData);
        break;

      case ItemType.Accessory:
        DisplayStatus.Instance.SelectAccessory.SelectEquip(this.ElementData.Type, this.ElementData);
        break;
    }
  }

  /// <summary>説明する</summary>
  public void Description()
  {
    switch (this.ElementData.Type)
    {
      case ItemType.Armor:
        DisplayStatus.Instance.SelectArmor.DescriptionEquip(this.ElementData);
        break;

      case ItemType.Accessory:
        DisplayStatus.Instance.SelectAccessory.DescriptionEquip(this.ElementData);
        break;
    }
  }

  /// <summary>説明する</summary>
  /// <param name="text">説明文</param>
  public void Description(Text text)
  {
    switch (this.ElementData.Type)
    {
      case ItemType.Armor:
        DisplayStatus.Instance.SelectArmor.DescriptionEquip(this.ElementData, text);
        break;

      case ItemType.Accessory:
        DisplayStatus.Instance.SelectAccessory.DescriptionEquip(this.ElementData, text);
        break;
    }
  }

  /// <summary>説明する</summary>
  /// <param name="image">説明画像</param>
  public void DescriptionImage(Image image)
  {
    // Copies whichever icon sprite this element is currently showing.
    image.sprite = this.Icon.sprite;
  }
}
