/*
 * Shared base for the weapon, armor and accessory lists on the equipment screen. ChangeEquip
 * resets sort and filter state, builds one element per owned item of Type through SetElementData,
 * resets the sort toggles and sorts. Refine and RefineEquip store a filter and rebuild through the
 * derived Refine, and Sort(int) switches or flips the active sort. Derived classes supply
 * selection, descriptions, changing, removing, filtering and sorting. On disable, new items that
 * were shown are recorded in the save data and the game is saved.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static ConstValue;
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Layout.Element;
using Util.Singleton;
using Util.UI.Buttons;

/// <summary>所有エレメントのベースクラス</summary>
public abstract class EquipElementController<Element, ElementData> : ScrollElementsControllerBase<Element, ElementData>
	where Element : ElementBase<ElementData>
	where ElementData : EquipElementData
{
	/// <summary>装備の種類</summary>
	[SerializeField]
	protected ItemType Type;
    /// <summary>説明文</summary>
    [SerializeField]
    protected Text Description;
	/// <summary>変更ボタン</summary>
	[SerializeField]
	protected Button ChangeButton;
	/// <summary>戻るボタン</summary>
	[SerializeField]
	protected CustomButton BackButton;
	/// <summary>精製(ダスト)ボタン</summary>
	[SerializeField]
	protected CustomToggle DustTogge;
	/// <summary>精製(ダスト)キャンセルボタン</summary>
	[SerializeField]
	protected CustomButton DustShootCancel;
	/// <summary>
	/// Shows total owned equipment of all three kinds against SaveData.HaveEquipMax.
	/// </summary>
	[SerializeField]
	protected Text Count;
	/// <summary>現在選択中の装備</summary>
	protected ElementData NowSelectEquip;
  /// <summary>ソートボタン</summary>
  [SerializeField]
	protected CustomToggle[] SortButtons;
	/// <summary>現在ソートしている種類</summary>
	protected int NowSort;
	/// <summary>現在の精錬しているタイプ</summary>
	public int NowRefine { get; private set; }
  /// <summary>
  /// The values match the ints RefineEquip receives: 0 shows all, 1 only equipped items, 2 only
  /// unequipped ones.
  /// </summary>
  protected enum RefineIsEquip {All, Equip, NoEquip}
	protected RefineIsEquip NowRefineIsEquip;

	public abstract bool DustShoot { set; }

	/// <summary>
	/// Builds nothing and waits one frame. The list is filled by ChangeEquip, or through Refine by
	/// derived classes.
	/// </summary>
	protected override IEnumerator SetElementDatas()
	{
    yield return null;
	}

	protected abstract ElementData SetElementData(int index);

	/// <summary>
	/// 装備を選択した際の処理
	/// </summary>
	/// <param name="type"></param>
	/// <param name="nowSelect"></param>
	public abstract void SelectEquip(ItemType type, ElementData nowSelect);

	/// <summary>
	/// 装備の説明を表示する
	/// </summary>
	/// <param name="nowSelect"></param>
	public void DescriptionEquip(ElementData nowSelect)
	{
		this.DescriptionEquip(nowSelect, this.Description);
	}

	/// <summary>
	/// 装備の説明を表示する際の処理
	/// </summary>
	/// <param name="nowSelect"></param>
	/// <param name="text"></param>
	public abstract void DescriptionEquip(ElementData nowSelect, Text text);

	/// <summary>
	/// 装備変更ボタンを押した際の処理
	/// </summary>
	public abstract void Change();

	/// <summary>
	/// 装備を外すボタンを押した際の処理
	/// </summary>
	public abstract void Remove();

	/// <summary>所有している装備の一覧リスト</summary>
	protected List<Vector2Int> HaveList =>
    this.Type switch
    {
      ItemType.Weapon => SaveData.Instance.HaveWeapon,
      ItemType.Armor => SaveData.Instance.HaveArmor,
      ItemType.Accessory => SaveData.Instance.HaveAccessory,
      _ => null
    };

  /// <summary>所有している装備一式データ</summary>
  protected EquipData _EquipData(int key) =>
    this.Type switch
    {
      ItemType.Weapon => AppData.Instance.WeaponDatas[key],
      ItemType.Armor => AppData.Instance.ArmorDatas[key],
      ItemType.Accessory => AppData.Instance.AccessoryDatas[key],
      _ => null
    };

	/// <summary>装備を精錬する</summary>
	protected abstract void Refine();

  /// <summary>装備をソートする</summary>
  /// <param name="ascendingOrder">昇順か</param>
	protected abstract void Sort(bool ascendingOrder);

	/// <summary>装備変更画面を設定する</summary>
	public void ChangeEquip()
	{
		this.ChangeButton.interactable = false;
		this.NowSort = 0;
		this.NowRefine = 0;
		this.NowRefineIsEquip = RefineIsEquip.All;
		// Replaced rather than cleared, then filled with one element per index of HaveList.
		this.ElementDatas = new List<ElementData>();
		for (int i = 0; i < this.HaveList.Count; i++)
		{
			ElementDatas.Add(this.SetElementData(i));
		}

		this.Description.text = "";
		// Each toggle is disabled while isOn changes, so any Sort(int) call raised by that change
		// returns early, since Sort(int) acts only on enabled buttons. Toggle 0 is set off and
		// keeps its image; the others are set on with their change image hidden.
		this.SortButtons[0].enabled = false;
		this.SortButtons[0].isOn = false;
		this.SortButtons[0].enabled = true;
		for(var i = 1; i < this.SortButtons.Length; i++)
    {
      this.SortButtons[i].enabled = false;
      this.SortButtons[i].isOn = true;
			this.SortButtons[i].ChangeImage.enabled = false;
      this.SortButtons[i].enabled = true;
		}
		// Starts with sort 0 in descending order.
		Sort(false);
	}

  /// <summary>精錬する</summary>
  /// <param name="type">精錬のタイプ 0:攻撃、1:防御他</param>
  public void Refine(int type)
	{
		this.NowRefine = type;
		this.ElementDatas.Clear();
		this.ChangeButton.interactable = false;
		// Clears the selection so no stale item stays selected once the list is rebuilt.
		this.NowSelectEquip = default;
		this.Refine();
	}

	/// <summary>装備か否か</summary>
	/// <param name="type">0:すべて表示 1:装備のみ表示 2:未装備のみ表示</param>
	public void RefineEquip(int type)
	{
		// The int is cast to the enum without a range check.
		this.NowRefineIsEquip = (RefineIsEquip)type;
		this.ElementDatas.Clear();
		this.ChangeButton.interactable = false;
		this.NowSelectEquip = default;
		this.Refine();
	}

  /// <summary>ソートする</summary>
  /// <param name="sortType">ソートのタイプ</param>
	public void Sort(int sortType)
	{
		if (this.SortButtons[sortType].enabled)
		{
			// Pressing the active sort again sorts by that toggle's isOn state. Pressing another
			// one, for example 2 while NowSort is 0, sets NowSort to 2, shows toggle 2's change
			// image, resets the others to on with hidden images and sorts descending.
			if (this.NowSort == sortType)
			{
				this.Sort(this.SortButtons[sortType].isOn);
			}
			else
			{
				this.NowSort = sortType;
				for (var i = 0; i < this.SortButtons.Length; i++)
				{
          if(sortType == i)
          {
            this.SortButtons[i].ChangeImage.enabled = true;
            continue;
          }

					this.SortButtons[i].enabled = false;
					this.SortButtons[i].isOn = true;
					this.SortButtons[i].ChangeImage.enabled = false;
					this.SortButtons[i].enabled = true;
				}
				Sort(false);
			}
		}
  }

	/// <summary>精錬(ダスト)のキャンセル</summary>
	public void DustCancel()
	{
		this.NowSelectEquip = default;
		// Drops the marked dust items, then rebuilds the list with the current refine type.
		this.DustIndex.Clear();
		this.Refine(this.NowRefine);
	}

  protected readonly List<int> DustIndex = new List<int>();

	protected override void OnEnable()
	{
		base.OnEnable();
		this.DisplayCount();
	}

	public void DisplayCount()
	{
		// For example, 10 weapons, 5 armors and 3 accessories show "18 / " followed by the
		// maximum.
		this.Count.text = string.Format("{0} / {1}",
			SaveData.Instance.HaveWeapon.Count + SaveData.Instance.HaveArmor.Count
			+ SaveData.Instance.HaveAccessory.Count, SaveData.HaveEquipMax);
	}

	void OnDisable()
	{
		if (null != this.ElementDatas)
		{
			// Picks entries that are both new and shown and not yet in ShowedNewEquip for this
			// Type and index, highest index first. For each, the first matching (type, index) pair
			// in NewGetEquip is added to ShowedNewEquip. Save runs whenever the list exists, even
			// if nothing was added.
			foreach (var data in this.ElementDatas.Where(e => e.IsNew && e.IsShowed).Where(e => !SaveData.Instance.ShowedNewEquip.Where(f => f.x == (int)this.Type && f.y == e.Index).Any()).OrderByDescending(e => e.Index))
			{
				foreach (var indexPair in SaveData.Instance.NewGetEquip)
				{
					if (indexPair.x == (int)this.Type && indexPair.y == data.Index)
					{
						SaveData.Instance.ShowedNewEquip.Add(indexPair);
						break;
					}
				}
			}
			SaveData.Instance.Save();
		}
	}
}
