/*
 * Manages the owned-weapon list: selecting, equipping, unequipping, filtering, sorting and
 * scrapping weapons. Each HaveWeapon entry pairs a weapon-data id in x with the index of the
 * holding member in y, or a negative value when nobody holds it. Each member's WeaponIndex points
 * back into HaveWeapon, and every equip or scrap path updates both sides of this link before
 * saving. Refine filters entries into ElementDatas and then sorts them. Sort pushes the resulting
 * order to the view through InitSetDatas, and the DustShoot setter enters scrap mode or confirms
 * the scrapping of all marked weapons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Util.Singleton;
using Util.UI.Texts;

/// <summary>
/// 武器のコントローラ
/// </summary>
public class WeaponElementController : EquipElementController<WeaponElement, WeaponElementData>
{
    /// <summary>
    /// 武器一覧の要素となるデータの初期化
    /// </summary>
    /// <param name="index">武器保有データのインデックス</param>
    /// <returns></returns>
    protected override WeaponElementData SetElementData(int index)
    => new WeaponElementData()
    {
        Index = index,
        IsSelect = false,
        IsNew = SaveData.Instance.NewGetEquip.Where(e => e.x == (int)Type).Where(e => e.y == index).Any(),
    };

    /// <summary>
    /// 装備選択時の処理
    /// </summary>
    /// <param name="type">装備の種類</param>
    /// <param name="nowSelect">選択された装備の情報</param>
    public override void SelectEquip(ConstValue.ItemType type, WeaponElementData nowSelect)
    {
        // With the scrap toggle on, a press only toggles this weapon's mark in DustIndex, with
        // IsSelect following membership, so several weapons can be marked. Otherwise a single
        // weapon is picked for equipping.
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
            // Change reads NowSelectEquip, and the change button becomes usable once a weapon is
            // picked here.
            NowSelectEquip = nowSelect;
            ChangeButton.interactable = true;

            //フレームの色を変更する
            for (int i = 0; i < ElementDatas.Count; i++)
            {
                // Every other element's selection is cleared first, so only the pressed weapon
                // shows a selected frame.
                ElementDatas[i].IsSelect = false;
            }

            nowSelect.IsSelect = true;

            // The status preview receives the owned-weapon index, not the weapon-data id.
            DisplayStatus.Instance.WhenChangedWeapon(nowSelect.Index);
        }
        // Both branches end by re-pushing ElementDatas so the frames reflect the new IsSelect
        // values.
        InitSetDatas(ElementDatas);
    }

    /// <summary>
    /// 装備の情報表示
    /// </summary>
    /// <param name="nowSelect">選択された装備の情報</param>
    /// <param name="text">装備情報を表示するText</param>
    public override void DescriptionEquip(WeaponElementData nowSelect, Text text)
    {
        var weaponData = nowSelect.Data;

        //武器名とその説明の表示
        var message = new System.Text.StringBuilder();
        message.AppendLine($"　　　{weaponData.RarityAndName}");
        // The format shows a sign on positive values and on zero: 5 gives "+5", 0 gives "+0", and
        // -12 gives "-12".
        message.AppendLine($"威力:{weaponData.Attack}　重さ:{weaponData.Weight}　命中補正:{weaponData.Hit.ToString("+##0;-###")}%\nｸﾘﾃｨｶﾙ補正:{weaponData.Critical.ToString("+##0;-###")}%");

        //能力値
        int displayCount = 0;
        // Stats equal to zero are left out, and displayCount picks the separator before each shown
        // stat. The first gets nothing, the fourth gets a newline, and the others get a full-width
        // space. With all six stats set, the text wraps after the third.
        if (weaponData.STR != 0)
        {
            message.Append($"ちから {CustomText.RichBlankFill(weaponData.STR, 3)}");
            displayCount++;
        }
        if (weaponData.DEX != 0)
        {
            message.Append($"{(displayCount == 0 ? "" : displayCount == 3 ? "\n" : "　")}器用さ {CustomText.RichBlankFill(weaponData.DEX, 3)}");
            displayCount++;
        }
        if (weaponData.AGI != 0)
        {
            message.Append($"{(displayCount == 0 ? "" : displayCount == 3 ? "\n" : "　")}素早さ {CustomText.RichBlankFill(weaponData.AGI, 3)}");
            displayCount++;
        }
        if (weaponData.VIT != 0)
        {
            message.Append($"{(displayCount == 0 ? "" : displayCount == 3 ? "\n" : "　")}体　力 {CustomText.RichBlankFill(weaponData.VIT, 3)}");
            displayCount++;
        }
        if (weaponData.WIL != 0)
        {
            message.Append($"{(displayCount == 0 ? "" : displayCount == 3 ? "\n" : "　")}精神力 {CustomText.RichBlankFill(weaponData.WIL, 3)}");
            displayCount++;
        }
        if (weaponData.LUC != 0)
        {
            // LUC is always last, so displayCount is not incremented after it.
            message.Append($"{(displayCount == 0 ? "" : displayCount == 3 ? "\n" : "　")}う　ん {CustomText.RichBlankFill(weaponData.LUC, 3)}");
        }
        text.text = message.ToString();
    }

    /// <summary>
    /// 装備の決定時の処理
    /// </summary>
    public override void Change()
    {
        //アイコンの色を変えた後に「変更」を押すとDisplayStatus.Instance.Index==装備した武器を持つメンバーとなる
        if (SaveData.Instance.HaveWeapon[NowSelectEquip.Index].y == DisplayStatus.Instance.Index)
        {
            //保存処理を挟まない
            BackButton.Click(true);
        }
        //他メンバーが装備している場合
        else if (SaveData.Instance.HaveWeapon[NowSelectEquip.Index].y >= 0)
        {
            // This branch runs when another member holds the selected weapon, and the player is
            // asked before it is taken from them.
            var window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
            // x selects the weapon's name from AppData, and y selects the current holder's name
            // and battle power.
            window.Message = $"{AppData.Instance.WeaponDatas[SaveData.Instance.HaveWeapon[NowSelectEquip.Index].x].Name}は\n{SaveData.Instance.HaveAllys[SaveData.Instance.HaveWeapon[NowSelectEquip.Index].y].Name}({SaveData.Instance.HaveAllys[SaveData.Instance.HaveWeapon[NowSelectEquip.Index].y].BattlePower})が装備しています\nよろしいですか？";
            window.OnPress = isYes =>
            {
                // Order matters here: the other holder is cleared through HaveWeapon[...].y before
                // that y is overwritten with the displayed member. For example, member 0 holds
                // weapon 4 and member 2 holds weapon 7, and 7 is chosen for member 0. The result
                // is HaveWeapon[4].y=-1, member 2's WeaponIndex=-1, member 0's WeaponIndex=7, and
                // HaveWeapon[7].y=0.
                if (isYes)
                {
                    //変更前に装備していた武器が存在していた場合
                    if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex >= 0)
                    {
                        //保有武器データを装備していない状態に更新
                        SaveData.Instance.HaveWeapon[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex]
                            = new Vector2Int(SaveData.Instance.HaveWeapon[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex].x, -1);
                    }

                    //他メンバーの武器データを解除して装備していない状態にする
                    SaveData.Instance.HaveAllys[SaveData.Instance.HaveWeapon[NowSelectEquip.Index].y].WeaponIndex = -1;
                    //メンバーのステータスを更新する
                    SaveData.Instance.HaveAllys[SaveData.Instance.HaveWeapon[NowSelectEquip.Index].y]._Weapon = null;

                    //メンバーの武器を更新する
                    SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex = NowSelectEquip.Index;
                    //保有武器データの持ち主を更新する
                    SaveData.Instance.HaveWeapon[NowSelectEquip.Index] = new Vector2Int(SaveData.Instance.HaveWeapon[NowSelectEquip.Index].x, DisplayStatus.Instance.Index);
                    //メンバーのステータスを更新する
                    SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index]._Weapon = null;

                    // The save happens before leaving the screen, and the battle power icon is
                    // refreshed after the equip data has changed.
                    SaveData.Instance.Save();
                    BackButton.Click(true);

                    DisplayStatus.Instance.Icon.ChangeBattlePower();
                }
            };
        }
        //だれも装備していない場合
        else
        {
            //変更前に装備していた武器が存在していた場合
            if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex >= 0)
            {
                //保有武器データを装備していない状態に更新
                SaveData.Instance.HaveWeapon[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex]
                    = new Vector2Int(SaveData.Instance.HaveWeapon[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex].x, -1);
            }

            //メンバーの武器を更新する
            SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex = NowSelectEquip.Index;
            //保有武器データの持ち主を更新する
            SaveData.Instance.HaveWeapon[NowSelectEquip.Index] = new Vector2Int(SaveData.Instance.HaveWeapon[NowSelectEquip.Index].x, DisplayStatus.Instance.Index);
            //メンバーのステータスを更新する
            SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index]._Weapon = null;

            // This is the same update as the confirmed path, without a previous holder to clear.
            SaveData.Instance.Save();
            BackButton.Click(true);

            DisplayStatus.Instance.Icon.ChangeBattlePower();
        }
    }

    /// <summary>
    /// 装備を外す
    /// </summary>
    public override void Remove()
    {
        // Only an existing weapon is released, but WeaponIndex is set to -1 and the data saved
        // even when the member held nothing.
        if (SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex >= 0)
        {
            //保有武器データを装備していない状態に更新
            SaveData.Instance.HaveWeapon[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex]
                = new Vector2Int(SaveData.Instance.HaveWeapon[SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex].x, -1);
            //メンバーのステータスを更新する
            SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index]._Weapon = null;
        }
        //メンバーの武器を更新する
        SaveData.Instance.HaveAllys[DisplayStatus.Instance.Index].WeaponIndex = -1;

        SaveData.Instance.Save();
        BackButton.Click(true);

        DisplayStatus.Instance.Icon.ChangeBattlePower();
    }

    /// <summary>
    /// Every owned weapon that passes both the equip-state filter and the weapon-type filter is
    /// appended to ElementDatas with its HaveWeapon index.
    /// </summary>
    protected override void Refine()
    {
        // A refine value other than the five listed weapon types applies no type filter.
        var mastery = (ConstValue.MasteryType)NowRefine;

        //装備状態と武器の種類で絞り込む
        for (int i = 0; i < SaveData.Instance.HaveWeapon.Count; i++)
        {
            // Equip keeps only held weapons (y ≥ 0) and NoEquip only free ones; any other value
            // keeps all of them.
            switch (NowRefineIsEquip)
            {
                case RefineIsEquip.Equip://装備
                    if (SaveData.Instance.HaveWeapon[i].y < 0) continue;
                    break;
                case RefineIsEquip.NoEquip://未装備
                    if (SaveData.Instance.HaveWeapon[i].y >= 0) continue;
                    break;
            }

            //武器のタイプによる絞り込み
            switch (mastery)
            {
                case ConstValue.MasteryType.Sword:
                case ConstValue.MasteryType.Ax:
                case ConstValue.MasteryType.Spear:
                case ConstValue.MasteryType.Bow:
                case ConstValue.MasteryType.Dagger:
                    // The type comes from the weapon data found through x, the weapon-data id.
                    if (AppData.Instance.WeaponDatas[SaveData.Instance.HaveWeapon[i].x].WeaponType != mastery) continue;
                    break;
            }
            //装備品を表示する
            ElementDatas.Add(SetElementData(i));
        }

        DisplayStatus.Instance.SetData();
        // Sort also calls InitSetDatas, and the description is cleared because the described
        // weapon may have been filtered out.
        Sort(SortButtons[NowSort].isOn);
        Description.text = "";
    }

    /// <summary>
    /// ソートの種類
    /// 
    /// 入手順、攻撃力順、重さ順、命中順、クリティカル順、レア度順
    /// </summary>
    private enum SortType
    {
        /// <summary>
        /// NowSort is cast to this enum and also indexes SortButtons, so these values must stay in
        /// line with the sort buttons.
        /// </summary>
        Acquisition = 0,
        Attack = 1,
        Weight = 2,
        Hit = 3,
        Critical = 4,
        Rarity = 5,
    }

    /// <summary>
    /// ソート処理
    /// </summary>
    /// <param name="ascendingOrder">昇順降順かを判定する</param>
    protected override void Sort(bool ascendingOrder)
    {
        // tagetStatus maps a weapon-data id to the stat being sorted on.
        System.Func<int, int> tagetStatus;
        IEnumerable<WeaponElementData> sortedDatas;
        switch ((SortType)NowSort)
        {
            case SortType.Acquisition:
                // Acquisition order puts the highest HaveWeapon index first.
                sortedDatas = ElementDatas.OrderByDescending(data => data.Index);
                break;
            case SortType.Attack:
                tagetStatus = id => AppData.Instance.WeaponDatas[id].Attack;
                // OrderByDescending starts a new stable sort, so ties keep the preceding id order.
                // For example, attack 10 with id 3, attack 12 with id 1, and attack 10 with id 2
                // sort to ids 1, 2, 3.
                sortedDatas = ElementDatas.OrderBy(data => SaveData.Instance.HaveWeapon[data.Index].x).OrderByDescending(data => tagetStatus(SaveData.Instance.HaveWeapon[data.Index].x));
                break;
            case SortType.Weight:
                tagetStatus = id => AppData.Instance.WeaponDatas[id].Weight;
                sortedDatas = ElementDatas.OrderBy(data => SaveData.Instance.HaveWeapon[data.Index].x).OrderByDescending(data => tagetStatus(SaveData.Instance.HaveWeapon[data.Index].x));
                break;
            case SortType.Hit:
                tagetStatus = id => AppData.Instance.WeaponDatas[id].Hit;
                sortedDatas = ElementDatas.OrderBy(data => SaveData.Instance.HaveWeapon[data.Index].x).OrderByDescending(data => tagetStatus(SaveData.Instance.HaveWeapon[data.Index].x));
                break;
            case SortType.Critical:
                tagetStatus = id => AppData.Instance.WeaponDatas[id].Critical;
                sortedDatas = ElementDatas.OrderBy(data => SaveData.Instance.HaveWeapon[data.Index].x).OrderByDescending(data => tagetStatus(SaveData.Instance.HaveWeapon[data.Index].x));
                break;
            case SortType.Rarity:
                tagetStatus = id => AppData.Instance.WeaponDatas[id].Rarity;
                sortedDatas = ElementDatas.OrderBy(data => SaveData.Instance.HaveWeapon[data.Index].x).OrderByDescending(data => tagetStatus(SaveData.Instance.HaveWeapon[data.Index].x));
                break;
            default:
                // An unknown sort value leaves the list as it is and skips InitSetDatas.
                return;
        }
        if (ascendingOrder)
        {
            // Ascending reverses the whole descending list, so ties also flip: the example above
            // becomes ids 3, 2, 1.
            ElementDatas = sortedDatas.Reverse().ToList();
        }
        else
        {
            ElementDatas = sortedDatas.ToList();
        }
        InitSetDatas(ElementDatas);
    }

    /// <summary>
    /// 武器を破棄するモードへ
    /// </summary>
    public override bool DustShoot
    {
        set
        {
            // Entering scrap mode clears marks and picks so no weapon starts out marked for disposal.
            if (value)//opened DustMode
            {
                foreach (var data in ElementDatas)
                {
                    data.IsSelect = false;
                }
                DustIndex.Clear();

                DisplayStatus.Instance.SetData();

                Sort(SortButtons[NowSort].isOn);
                Description.text = "";

                WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = "装備を廃棄すると\n鮮度がレア度に応じて回復します";
            }
            else if (DustIndex.Count == 0)
            {
                // Leaving scrap mode with nothing marked cancels without any prompt.
                DustShootCancel.Click(true);
            }
            else//close DustMode
            {
                var window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();

                int heal = 0;
                foreach (var index in DustIndex)
                {
                    // Each weapon contributes its rarity divided by three, rounded up, so rarities
                    // 1, 3 and 5 heal 1+1+2=4.
                    heal += Mathf.CeilToInt(AppData.Instance.WeaponDatas[SaveData.Instance.HaveWeapon[index].x].Rarity / 3f);
                }
                // The preview caps the new value at OverMaxStamina, matching the cap on the amount
                // passed to HealStamina below.
                window.Message = $"{DustIndex.Count}個の装備を廃棄します\n(鮮度が{SaveData.Instance.Stamina}→{Mathf.Min(SaveData.Instance.Stamina + heal, StaminaController.OverMaxStamina)}に回復します)\nよろしいですか？";
                window.OnPress = (isYes) =>
                {
                    if (isYes)
                    {
                        // Removing from the highest index first keeps lower marked indexes valid.
                        // With marks 2 and 5, removing 2 first would make 5 point at the former 6.
                        DustIndex.Sort((a, b) => { return b.CompareTo(a); });
                        foreach (var index in DustIndex)
                        {
                            //誰か装備している場合は武器を外す
                            if (SaveData.Instance.HaveWeapon[index].y >= 0)
                            {
                                SaveData.Instance.HaveAllys[SaveData.Instance.HaveWeapon[index].y].WeaponIndex = -1;
                                // The holder gets the bare-hands weapon rather than null.
                                SaveData.Instance.HaveAllys[SaveData.Instance.HaveWeapon[index].y]._Weapon = WeaponData.BareHandsData;
                            }
                            //削除されるもの以降のインデックスを持つもののインデックスを下げる
                            foreach (var item in SaveData.Instance.HaveAllys)
                            {
                                // The comparison is strict, so the holder just set to -1 is
                                // untouched, while a member holding index 6 moves to 5 when index
                                // 3 is scrapped.
                                if (index < item.WeaponIndex)
                                {
                                    item.WeaponIndex--;
                                    item._Weapon = null;
                                }
                            }
                            // The scrapped weapon's new and seen markers go with it.
                            SaveData.Instance.NewGetEquip.Remove(new Vector2Int((int)Type, index));
                            SaveData.Instance.ShowedNewEquip.Remove(new Vector2Int((int)Type, index));
                            // The loop walks backward so RemoveAt does not skip an element.
                            // Entries below the scrapped index are unaffected, the matching entry
                            // is removed, and higher entries shift down along with their new and
                            // seen markers. HaveWeapon.RemoveAt runs only after every index-based
                            // reference has been adjusted.
                            for (int i = ElementDatas.Count - 1; i >= 0; i--)
                            {
                                if (index > ElementDatas[i].Index) continue;
                                if (index == ElementDatas[i].Index)
                                {
                                    ElementDatas.RemoveAt(i);
                                }
                                else
                                {
                                    // Only the first matching marker for each weapon is shifted.
                                    for (int j = 0; j < SaveData.Instance.NewGetEquip.Count; j++)
                                    {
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
                                    // Index is decremented only after the marker loops, because
                                    // they match on the old value.
                                    ElementDatas[i].Index--;
                                }
                            }
                            //全てのデータを更新
                            SaveData.Instance.HaveWeapon.RemoveAt(index);
                        }

                        // The message shows HealStamina's return value for the capped heal amount.
                        WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = $"装備を廃棄して鮮度が{StaminaController.Instance.HealStamina((byte)Mathf.Min(StaminaController.OverMaxStamina, heal))}回復しました";

                        DustIndex.Clear();
                        DisplayStatus.Instance.SetData();

                        Sort(SortButtons[NowSort].isOn);
                        Description.text = "";

                        //個数を表示
                        DisplayCount();

                        // Turning the toggle off leaves scrap mode once the list, count and status
                        // have been refreshed.
                        DustTogge.isOn = false;
                    }
                };
            }
        }
    }
}
