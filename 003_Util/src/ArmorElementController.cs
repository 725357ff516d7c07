/*
 * Lists the owned armor or accessories for the ally shown in DisplayStatus and lets the player
 * equip, unequip or discard them. HaveList pairs each owned item's data id (x) with the index of
 * the ally wearing it (y, -1 when unworn), and each ArmorElementData points back into it by Index;
 * DustIndex collects HaveList indices marked for disposal. Refine filters HaveList into
 * ElementDatas, Sort orders them and InitSetDatas redraws, while SelectEquip records
 * NowSelectEquip for Change to apply. Equip changes write into SaveData.Instance.HaveAllys and
 * save at once, and discarding renumbers stored indices above each removed entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Util.UI.Texts;

/// <summary>
/// アイテム1つを表示したUIを制御するクラス
/// </summary>
public class ArmorElementController : EquipElementController<ArmorElement, ArmorElementData>
{
    /// <summary>
    /// Accessory slot of the displayed ally being edited; SetElementData treats slot 1 as the other
    /// slot when this is 0 and slot 0 for any other value.
    /// </summary>
    private int AccessoryIndex;

    public void SetAccessoryIndex(int value)
    {
        AccessoryIndex = value;
    }

    /// <summary>
    /// Table matching Type, keyed by the x of a HaveList entry; any other item type yields null, so
    /// lookups through it work only for armor and accessories.
    /// </summary>
    protected Dictionary<int, ArmorData> Datas
    {
        get
        {
            switch (Type)
            {
                case ConstValue.ItemType.Armor: 
                    return AppData.Instance.ArmorDatas;
                case ConstValue.ItemType.Accessory:
                    return AppData.Instance.AccessoryDatas;
            }

            return null;
        }
    }

    /// <summary>
    /// Yields once and does nothing; element data is built per item by SetElementData, called from
    /// Refine.
    /// </summary>
    protected override IEnumerator SetElementDatas(){ yield return null; }
    #region Sort

    /// <summary>
    /// Member order matches NowSort, which Sort compares against after casting each member to int.
    /// </summary>
    private enum SortType 
    { 
        Acquisition,
        Diffence,
        Weight,
        Dodge,
        Rarity,
    }
    /// <summary>
    /// 所持アイテムリストから表示UIのデータを設定
    /// </summary>
    protected override ArmorElementData SetElementData(int index)
    {
        // 選択中の装備と入れ替え可能かを決定する
        if (Type == ConstValue.ItemType.Accessory && !DustTogge.isOn)
        {
            // In accessory equip mode an item is disabled when the other slot holds an accessory
            // of the same Type, unless that Type is 1, which NakedData also uses, so an empty
            // other slot allows every item.
            ArmorData[] accessories = DisplayStatus.Instance.Data.Accessorys;
            byte otherType = accessories[AccessoryIndex == 0 ? 1 : 0].Type;
            
            return new ArmorElementData
            {
                Type = Type,
                Index = index,
                IsSelect = false,
                Interactable = otherType == 1 || otherType != Datas[HaveList[index].x].Type,
                IsNew = SaveData.Instance.NewGetEquip.Where(e => e.x == (int)Type).Where(e => e.y == index).Any()
            };  
        }
        // Armor, and accessories in discard mode, stay selectable; IsNew is true when NewGetEquip
        // holds the pair (item type as int, HaveList index).
        return new ArmorElementData
        {
            Type = Type,
            Index = index,
            IsSelect = false,
            Interactable = true,
            IsNew = SaveData.Instance.NewGetEquip.Where(e => e.x == (int)Type).Where(e => e.y == index).Any()
        };  
    }

    /// <summary>
    /// 表示UIが選択されたとき
    /// </summary>
    public override void SelectEquip(ConstValue.ItemType type, ArmorElementData nowSelect)
    {
        // In discard mode a tap toggles the item in DustIndex, so any number can be marked;
        // otherwise a single item is selected and previewed in the status window.
        if (DustTogge.isOn)
        {
            if (DustIndex.Contains(nowSelect.Index))
            {
                nowSelect.IsSelect = false;
                DustIndex.Remove(nowSelect.Index);
            }
            else
            {
                nowSelect.IsSelect = true;
                DustIndex.Add(nowSelect.Index);
            }
        }
        else
        {
            // Change reads NowSelectEquip, so the button is enabled after it has been set.
            NowSelectEquip = nowSelect;
            ChangeButton.interactable = true;

            // Clears every highlight so just the tapped element ends up selected.
            for (int i = 0; i < ElementDatas.Count; i++)
            {
                ElementDatas[i].IsSelect = false;
            }

            nowSelect.IsSelect = true;

            switch (type)
            {
                case ConstValue.ItemType.Armor: 
                    DisplayStatus.Instance.WhenChangedArmor(nowSelect.Index);
                    break;
                case ConstValue.ItemType.Accessory:
                    DisplayStatus.Instance.WhenChangedAccessory(nowSelect.Index, AccessoryIndex);
                    break;
            }
        }

        // Redraws the list in both modes so the IsSelect changes appear.
        InitSetDatas(ElementDatas);
    }

    public override void DescriptionEquip(ArmorElementData nowSelect, Text text)
    {
        ArmorData data = nowSelect.Data;
    
        StringBuilder sentence = new StringBuilder();
        sentence.AppendLine($"　　　{data.RarityAndName}");
        // The format '+##0;-##0' signs the dodge value both ways: 5 shows as +5, -3 as -3 and 0 as
        // +0.
        sentence.AppendLine($"守備力:{data.Diffence}　重さ:{data.Weight}　回避補正:{data.Dodge.ToString("+##0;-##0")}%");
        
        int count = 0;
        if (data.STR != 0)
        {
            sentence.Append($"ちから {CustomText.RichBlankFill(data.STR, 3)}");
            count++;
        }

        if (data.DEX != 0)
        {
            sentence.Append($"{(count == 0 ? "" : count == 3 ? "\n": "　")}器用さ {CustomText.RichBlankFill(data.DEX, 3)}");
            count++;
        }

        if (data.AGI != 0)
        {
            sentence.Append($"{(count == 0 ? "" : count == 3 ? "\n": "　")}素早さ {CustomText.RichBlankFill(data.AGI, 3)}");
            count++;
        }

        if (data.VIT != 0)
        {
            sentence.Append($"{(count == 0 ? "" : count == 3 ? "\n": "　")}体　力 {CustomText.RichBlankFill(data.VIT, 3)}");
            count++;
        }

        if (data.WIL != 0)
        {
            sentence.Append($"{(count == 0 ? "" : count == 3 ? "\n": "　")}精神力 {CustomText.RichBlankFill(data.WIL, 3)}");
            count++;
        }

        // LUC is the last stat, so count is not increased after it.
        if (data.LUC != 0)
        {
            sentence.Append($"{(count == 0 ? "" : count == 3 ? "\n": "　")}う　ん {CustomText.RichBlankFill(data.LUC, 3)}");
        }

        text.text = sentence.ToString();
    }

    #endregion

    public override void Change()
    {
        // The item is already worn by the displayed ally, so save data is left alone and the
        // screen returns through BackButton.
        if (HaveList[NowSelectEquip.Index].y == DisplayStatus.Instance.Index)
        {
            // 装備解除装備が選択されている時
            BackButton.Click(true);
        }
        else if(0 <= HaveList[NowSelectEquip.Index].y)
        {
            // 既に装備されている装備が選択されている時
            var window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
            // The item is worn by another ally (y ≥ 0): the question names the item and that ally
            // with battle power, and nothing changes until the player answers yes.
            window.Message = $"{Datas[HaveList[NowSelectEquip.Index].x].Name}は\n" +
                             $"{SaveData.Instance.HaveAllys[HaveList[NowSelectEquip.Index].y].Name}" +
                             $"({SaveData.Instance.HaveAllys[HaveList[NowSelectEquip.Index].y].BattlePower})が装備しています\n" +
                             $"よろしいですか？";
            window.OnPress = (isYes) =>
            {
                if (isYes)
                {
                    switch (Type)
                    {
                        case ConstValue.ItemType.Armor: 
                            // The displayed ally's current armor is marked unworn in HaveList
                            // first, while ArmorIndex still points to it; the assignments below
                            // overwrite that index.
                            if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex >= 0)
                            {
                                HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex] =
                                    new Vector2Int(HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex].x, -1);
                            }

                            // HaveList[NowSelectEquip.Index].y still names the previous wearer
                            // here because it is rewritten only after the switch, so that ally is
                            // unequipped before the displayed ally takes the item.
                            SaveData.Instance.HaveAllys[HaveList[NowSelectEquip.Index].y].ArmorIndex = -1;
                            SaveData.Instance.HaveAllys[HaveList[NowSelectEquip.Index].y]._Armor = null;
                            SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex = NowSelectEquip.Index;
                            SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index]._Armor = null;
                            break;
                        case ConstValue.ItemType.Accessory:
                            if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex] >= 0)
                            {
                                HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex]] =
                                    new Vector2Int(HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex]].x, -1);
                            }
                            // Finds which slot of the previous wearer holds this item, resets it
                            // to NakedData and stops at the first match.
                            for (int i = 0; i < SaveData.Instance.HaveAllys[HaveList[NowSelectEquip.Index].y].AccessoryIndex.Length; i++)
                            {
                                if (SaveData.Instance.HaveAllys[HaveList[NowSelectEquip.Index].y].AccessoryIndex[i] == NowSelectEquip.Index)
                                {
                                    SaveData.Instance.HaveAllys[HaveList[NowSelectEquip.Index].y].AccessoryIndex[i] = -1;
                                    SaveData.Instance.HaveAllys[HaveList[NowSelectEquip.Index].y].Accessorys[i] = ArmorData.NakedData;
                                    break;
                                }
                            }
                            SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex] = NowSelectEquip.Index;
                            SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index]._Accessorys = null;

                            break;
                        default:
                            // Other item types leave save data untouched and skip saving.
                            return;
                    }
                    
                    // Ownership in HaveList moves last, after every read of the old wearer above.
                    HaveList[NowSelectEquip.Index] = new Vector2Int(HaveList[NowSelectEquip.Index].x, DisplayStatus.Instance.Index);
                    SaveData.Instance.Save();
                    
                    BackButton.Click(true);
                    
                    DisplayStatus.Instance.Icon.ChangeBattlePower();
                }
            };
        }
        else
        {
            // 未装備装備が選択されている時
            switch (Type)
            {
                // Unworn item (y < 0): no confirmation; any item the displayed ally already has in
                // this slot is released in HaveList before the new index is stored.
                case ConstValue.ItemType.Armor: 
            
                    if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex >= 0)
                    {
                        HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex] =
                            new Vector2Int(HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex].x, -1);
                    }

                    SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex = NowSelectEquip.Index;
                    SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index]._Armor = null;
                    break;
                case ConstValue.ItemType.Accessory:
                
                    if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex] >= 0)
                    {
                        HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex]] =
                            new Vector2Int(HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex]].x, -1);
                    }
                    SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex] = NowSelectEquip.Index;
                    // The accessory slot receives its ArmorData straight from Datas, whereas the
                    // armor branch clears _Armor instead.
                    SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].Accessorys[AccessoryIndex] = Datas[HaveList[NowSelectEquip.Index].x];
                    break;
                default:
                    return;
            }
                    
            HaveList[NowSelectEquip.Index] = new Vector2Int(HaveList[NowSelectEquip.Index].x, DisplayStatus.Instance.Index);
            SaveData.Instance.Save();
                    
            BackButton.Click(true);
            
            DisplayStatus.Instance.Icon.ChangeBattlePower();
        }
    }

    /// <summary>
    /// Unequips the displayed ally's item in the current slot: a worn item is marked unworn in
    /// HaveList and replaced by NakedData, then the index becomes -1; it saves and leaves the
    /// screen even when the slot was already empty.
    /// </summary>
    public override void Remove()
    {
        switch (Type)
        {
            case ConstValue.ItemType.Armor:
                if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex >= 0)
                {
                    HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex] =
                        new Vector2Int(HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex].x, -1);

                    SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index]._Armor = ArmorData.NakedData;
                }

                SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].ArmorIndex = -1;
                break;
            case ConstValue.ItemType.Accessory:
                if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex] >= 0)
                {
                    HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex]] =
                        new Vector2Int(HaveList[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex]].x, -1);
                    SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].Accessorys[AccessoryIndex] = ArmorData.NakedData;
                }
                SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].AccessoryIndex[AccessoryIndex] = -1;
                break;
            default:
                return;
        }
        SaveData.Instance.Save();
            
        BackButton.Click(true);
            
        DisplayStatus.Instance.Icon.ChangeBattlePower();
    }

    protected override void Refine()
    {
        // Appends matching items to ElementDatas in HaveList order: Equip keeps worn items (y ≥
        // 0), NoEquip keeps unworn ones, and any other setting keeps both.
        for (int i = 0; i < HaveList.Count; i++)
        {
            // 表示したい装備状態ではない場合
            switch (NowRefineIsEquip)
            {
                case RefineIsEquip.Equip:
                    if (HaveList[i].y < 0) continue;
                    break;
                case RefineIsEquip.NoEquip:
                    if (HaveList[i].y >= 0) continue;
                    break;
            }
            
            // NowRefine 0 shows every Type; any other value must equal the item's ArmorData.Type,
            // so 5 keeps only Type 5 items.
            if (NowRefine == 0 || NowRefine == Datas[HaveList[i].x].Type)
            {
                ElementDatas.Add(SetElementData(i));
            }
        }
        
        // ステータスウィンドウ更新
        DisplayStatus.Instance.SetData();
        
        // 並び替え
        Sort(SortButtons[NowSort].isOn);
        
        // 装備説明をリセット
        Description.text = "";
    }

    protected override void Sort(bool ascendingOrder)
    {
        IOrderedEnumerable<ArmorElementData> sort;
        switch (NowSort)
        {
            case (int) SortType.Acquisition:
                // Acquisition puts the highest HaveList index first.
                sort = ElementDatas.OrderByDescending(data => data.Index);
                break;
            case (int) SortType.Diffence: 
                // OrderBy is stable, so ordering by data id and then by the stat descending leaves
                // id as the tie-breaker: defences 5, 8, 5 on ids 3, 1, 2 give 8 (id 1), 5 (id 2),
                // 5 (id 3).
                sort = ElementDatas.OrderBy(data => HaveList[data.Index].x).OrderByDescending(data => Datas[HaveList[data.Index].x].Diffence);
                break;
            case (int) SortType.Weight:
                sort = ElementDatas.OrderBy(data => HaveList[data.Index].x).OrderByDescending(data => Datas[HaveList[data.Index].x].Weight);
                break;
            case (int) SortType.Dodge:
                sort = ElementDatas.OrderBy(data => HaveList[data.Index].x).OrderByDescending(data => Datas[HaveList[data.Index].x].Dodge);
                break;
            case (int) SortType.Rarity:
                sort = ElementDatas.OrderBy(data => HaveList[data.Index].x).OrderByDescending(data => Datas[HaveList[data.Index].x].Rarity);
                break;
            // An unknown NowSort leaves ElementDatas and the display unchanged.
            default:
                return;
        }
        
        // Ascending reverses the whole descending sequence, ties included, so the example above
        // becomes 5 (id 3), 5 (id 2), 8 (id 1).
        if (ascendingOrder)
        {
            ElementDatas = sort.Reverse().ToList();
        }
        else
        {
            ElementDatas = sort.ToList();
        }

        // UI表示
        InitSetDatas(ElementDatas);
    }

    public override bool DustShoot
    {
        set
        {
            // Setting true enters discard mode: every item becomes selectable, including
            // accessories SetElementData had disabled, and earlier marks are cleared.
            if (value)
            {
                foreach (var data in ElementDatas)
                {
                    data.Interactable = true;
                    data.IsSelect = false;
                }
                DustIndex.Clear();
                // ステータスウィンドウ更新
                DisplayStatus.Instance.SetData();

                // ソート表記再設定
                Sort(SortButtons[NowSort].isOn);

                // 装備説明をリセット
                Description.text = "";

                // 説明
                WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = 
                    $"装備を廃棄すると\n鮮度がレア度に応じて回復します";
            }
            else
            {
                // Setting false with nothing marked just cancels through DustShootCancel.
                if (DustIndex.Count == 0)
                {
                    DustShootCancel.Click(true);
                }
                else
                {
                    var window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();

                    int heal = 0;
                    foreach (var index in DustIndex)
                    {
                        // Each discarded item restores ceil(Rarity / 3): rarities 1, 3 and 4 give
                        // 1 + 1 + 2 = 4; the preview caps the new stamina at OverMaxStamina.
                        heal += Mathf.CeilToInt(Datas[HaveList[index].x].Rarity / 3.0f);
                    }

                    window.Message = $"{DustIndex.Count}個の装備を廃棄します\n" +
                                     $"(鮮度が{SaveData.Instance.Stamina}→{Mathf.Min(SaveData.Instance.Stamina + heal, StaminaController.OverMaxStamina)}に回復します)\n" +
                                     $"よろしいですか？";
                    window.OnPress = isYes =>
                    {
                        if (isYes)
                        {
                            // Removing from the highest HaveList index down keeps the indices
                            // still waiting in DustIndex valid, because RemoveAt shifts only the
                            // entries above the removed one.
                            DustIndex.Sort((a,b) => b.CompareTo(a));
                            switch (Type)
                            {
                                case ConstValue.ItemType.Armor:
                                    foreach (var index in DustIndex)
                                    {
                                        // The wearer is read before RemoveAt and gets NakedData
                                        // and -1 in place of the discarded armor.
                                        if (HaveList[index].y >= 0)
                                        {
                                            SaveData.Instance.HaveAllys[HaveList[index].y].ArmorIndex = -1;
                                            SaveData.Instance.HaveAllys[HaveList[index].y]._Armor = ArmorData.NakedData;
                                        }
                            
                                        foreach (var ally in SaveData.Instance.HaveAllys)
                                        {
                                            // Strictly greater, because the equal index was
                                            // cleared above; every ally's later armor index drops
                                            // by one to follow the RemoveAt below.
                                            if(ally.ArmorIndex > index)
                                            {
                                                ally.ArmorIndex--;
                                                ally._Armor = null;
                                            }
                                        }
                                        // The discarded item's new and seen markers go with it.
                                        SaveData.Instance.NewGetEquip.Remove(new Vector2Int((int)Type, index));
                                        SaveData.Instance.ShowedNewEquip.Remove(new Vector2Int((int)Type, index));

                                        // Walks ElementDatas backwards so RemoveAt skips nothing;
                                        // the discarded element is dropped and each element above
                                        // it has its Index and markers moved down by one, matching
                                        // the HaveList shift.
                                        for (int i = ElementDatas.Count - 1; i >= 0; i--)
                                        {
                                            if (ElementDatas[i].Index >= index)
                                            {
                                                if (ElementDatas[i].Index == index)
                                                {
                                                    ElementDatas.RemoveAt(i);
                                                }
                                                else
                                                {
                                                    // The new and seen markers shift with the armor, as in the accessory branch.
                                                    for (int j = 0; j < SaveData.Instance.NewGetEquip.Count; j++)
                                                        if (SaveData.Instance.NewGetEquip[j] == new Vector2Int((int)Type, ElementDatas[i].Index)) { SaveData.Instance.NewGetEquip[j] = new Vector2Int((int)Type, ElementDatas[i].Index - 1); break; }
                                                    for (int j = 0; j < SaveData.Instance.ShowedNewEquip.Count; j++)
                                                        if (SaveData.Instance.ShowedNewEquip[j] == new Vector2Int((int)Type, ElementDatas[i].Index)) { SaveData.Instance.ShowedNewEquip[j] = new Vector2Int((int)Type, ElementDatas[i].Index - 1); break; }
                                                    ElementDatas[i].Index--;
                                                }
                                            }
                                        }
                            
                                        HaveList.RemoveAt(index);
                                    }
                                    break;
                                case ConstValue.ItemType.Accessory:
                                
                                    foreach (var index in DustIndex)
                                    {
                                        // Only the first slot of the wearer holding this index is
                                        // emptied.
                                        if (HaveList[index].y >= 0)
                                        {
                                            for (int i = 0; i < SaveData.Instance.HaveAllys[HaveList[index].y].Accessorys.Length; i++)
                                            {
                                                if (SaveData.Instance.HaveAllys[HaveList[index].y].AccessoryIndex[i] == index)
                                                {
                                                    SaveData.Instance.HaveAllys[HaveList[index].y].AccessoryIndex[i] = -1;
                                                    SaveData.Instance.HaveAllys[HaveList[index].y].Accessorys[i] = ArmorData.NakedData;
                                                    break;
                                                }
                                            }
                                        }
                            
                                        // As with armor, every ally's accessory slot index above
                                        // the removed one drops by one.
                                        foreach (var ally in SaveData.Instance.HaveAllys)
                                        {
                                            for (int i = 0; i < ally.AccessoryIndex.Length; i++)
                                            {
                                                if (ally.AccessoryIndex[i] > index)
                                                {
                                                    ally.AccessoryIndex[i]--;
                                                    // The cache reloads from the shifted index, as in the armor branch.
                                                    ally._Accessorys = null;
                                                }
                                            }
                                        }
                                        SaveData.Instance.NewGetEquip.Remove(new Vector2Int((int)Type, index));
                                        SaveData.Instance.ShowedNewEquip.Remove(new Vector2Int((int)Type, index));

                                        for (int i = ElementDatas.Count - 1; i >= 0; i--)
                                        {
                                            if (ElementDatas[i].Index >= index)
                                            {
                                                if (ElementDatas[i].Index == index)
                                                {
                                                    ElementDatas.RemoveAt(i);
                                                }
                                                else
                                                {
                                                    for (int j = 0; j < SaveData.Instance.NewGetEquip.Count; j++)
                                                    {
                                                        // Markers are matched on both item type and old
                                                        // index, so entries of the other item type stay put.
                                                        if (SaveData.Instance.NewGetEquip[j].x == (int)Type && SaveData.Instance.NewGetEquip[j].y == ElementDatas[i].Index)
                                                        {
                                                            SaveData.Instance.NewGetEquip[j] = new Vector2Int(SaveData.Instance.NewGetEquip[j].x, SaveData.Instance.NewGetEquip[j].y - 1);
                                                            break;
                                                        }
                                                    }

                                                    for (int j = 0; j < SaveData.Instance.ShowedNewEquip.Count; j++)
                                                    {
                                                        if (SaveData.Instance.ShowedNewEquip[j].x == (int)Type && SaveData.Instance.ShowedNewEquip[j].y == ElementDatas[i].Index)
                                                        {
                                                            SaveData.Instance.ShowedNewEquip[j] = new Vector2Int(SaveData.Instance.ShowedNewEquip[j].x, SaveData.Instance.ShowedNewEquip[j].y - 1);
                                                            break;
                                                        }
                                                    }

                                                    ElementDatas[i].Index--;
                                                }
                                            }
                                        }
                            
                                        HaveList.RemoveAt(index);
                                    }
                                    break;
                            }
                            
                            // HealStamina receives the total capped at OverMaxStamina and cast to
                            // byte, and the message shows the value it returns.
                            WindowManager.Instance.CreateWindow(WindowManager.Window.Message)
                                .GetComponent<MessageWindow>().Message = $"装備を廃棄して鮮度が{StaminaController.Instance.HealStamina((byte)Mathf.Min(StaminaController.OverMaxStamina, heal))}回復しました";
                        
                            // Once everything is renumbered, the marks are cleared and the view is
                            // refreshed, recounted and taken out of discard mode.
                            DustIndex.Clear();
                
                            // ステータスウィンドウ更新
                            DisplayStatus.Instance.SetData();

                            // 並び替え
                            Sort(SortButtons[NowSort].isOn);

                            // 装備説明をリセット
                            Description.text = "";
                            
                            DisplayCount();
                            DustTogge.isOn = false;
                        }
                    };
                }
            }
        }
    }
}
