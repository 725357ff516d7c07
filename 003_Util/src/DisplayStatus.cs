/*
 * Fills the status screen for one owned ally and previews how an equipment swap would change it.
 * ShowStatus picks the ally by index into SaveData.Instance.HaveAllys and makes sure its stand
 * sprite is loaded. It then calls SetData, which stores Index and writes the panels from the Data
 * property. ChangeEquip draws a modified copy against that same live Data, so it only makes sense
 * after SetData has set Index. The Icon property remembers which list icon has its selection frame
 * lit; ClearIcon or the next ShowStatus turns that frame off.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Util.Coroutines;
using Util.Scenes;
using Util.Singleton;
using Util.Tasks;
using Util.UI;
using Util.UI.Texts;

/// <summary>
/// ステータス画面の表示を管理するクラス
/// </summary>
public class DisplayStatus : Util.Singleton.SingletonMonoBehaviour<DisplayStatus>
{
    /// <summary>
    /// Minimum time in milliseconds that the loading scene stays up when ShowStatus opens the
    /// screen from hidden.
    /// </summary>
    private const int MIN_LOAD_TIME = 500;

    /// <summary>
    /// Re-reads the save list on every access, so all readers see the ally at the current Index,
    /// including later edits to it.
    /// </summary>
    public AllyData Data => SaveData.Instance.HaveAllys[Index];
    public int Index { get; private set; }
    public StatusIcon Icon { get; private set; }

    /// <summary>
    /// ステータスを表示
    /// </summary>
    public void ShowStatus(int index, StatusIcon icon)
    {
        // The same token is handed to the task runner and to the async load and delay, so both
        // awaits can be cancelled together.
        CancellationTokenSource cancel = new CancellationTokenSource();

        TaskController.Instance.TaskRun((int)ConstValue.TaskKey.DisplayStatus, cancel, async () =>
        {
            var data = SaveData.Instance.HaveAllys[index];
            // An already open screen takes the direct path and only swaps the data. A hidden
            // screen goes through the loading scene first.
            if(gameObject.activeSelf)
            {
                // The stand sprite is cached on the ally data, so the synchronous load happens
                // only the first time this ally is shown.
                if (data.Stand == null)
                {
                    data.Stand = Resources.Load<Sprite>(data.StandPath);
                }
                SetData(index);
                // Any open equipment picker is refreshed with its current refine value so it
                // matches the newly selected ally.
                if (SelectWeapon?.gameObject?.activeSelf == true)
                {
                    SelectWeapon.Refine(SelectWeapon.NowRefine);
                }
                if (SelectArmor?.gameObject?.activeSelf == true)
                {
                    SelectArmor.Refine(SelectArmor.NowRefine);
                }
                if (SelectAccessory?.gameObject?.activeSelf == true)
                {
                    SelectAccessory.Refine(SelectAccessory.NowRefine);
                }
            }
            else
            {
                // IsPress is held true while the loading scene is up and reset once it has faded
                // out.
                SelectableController.IsPress = true;
                SceneController.Instance.AddScene(Scene._NowLoading);
                DateTime start = DateTime.Now;

                if (data.Stand == null)
                {
                    data.Stand = await ResourcesUtil.LoadAsync<Sprite>(data.StandPath, cancel);
                }

                // Pads the wait up to MIN_LOAD_TIME. If the sprite load took 120 ms, the delay
                // asked for is 500 - 120 = 380 ms.
                await UniTaskUtil.Delay(cancel, MIN_LOAD_TIME - (int)(DateTime.Now - start).TotalMilliseconds);

                // SetData activates this object, so the status screen appears here, after the ally
                // list is hidden.
                StatusController.Instance.AllyListParent.SetActive(false);
                SetData(index);
                NowLoadingWindow.Instance.FadeOut();
                SelectableController.IsPress = false;
            }

            // The previous icon's frame is turned off before the new one is lit, so only one frame
            // stays selected. The icon argument must not be null.
            if (Icon != null)
            {
                Icon.SelectFrame.enabled = false;
            }
            Icon = icon;
            Icon.SelectFrame.enabled = true;
        });
    }

    /// <summary>
    /// Redraws the ally already selected, for example after its stats or equipment were changed
    /// elsewhere.
    /// </summary>
    public void SetData()
    {
        SetData(Index);
    }

    [Header("LeftTop")]
    [SerializeField]
    private Text Name;
    [SerializeField]
    private Text Job, Gender;
    [SerializeField]
    private Image Stand;
    [SerializeField]
    private Text Type, Flaver;
    [Header("RightTop")]
    [SerializeField]
    private ComparisonStatus BattlePower;
    [SerializeField]
    private ComparisonStatus HP, WP;
    [SerializeField]
    private Text SP;
    [SerializeField]
    private ComparisonStatus Attack, Diffence;
    [SerializeField]
    private Text Dodge;
    [SerializeField]
    private StatusGuage STR, DEX, AGI, VIT, WIL, LUC;
    /// <summary>
    /// Evaluation ranks ordered from S down to G.
    /// </summary>
    public enum EvaluationRank
    {
        S, A, B, C, D, E, F, G
    }
    [SerializeField]
    private Sprite[] RankSprites;

    [Header("LeftBottom")]
    [SerializeField]
    private WeaponElement Weapon;
    [SerializeField]
    private ArmorElement Armor;
    [SerializeField]
    private ArmorElement[] Accessorys;
    [SerializeField]
    private Text Critical, Hit, Weight;
    public WeaponElementController SelectWeapon;
    public ArmorElementController SelectArmor, SelectAccessory;

    [Header("RightBottom")]
    [SerializeField]
    private MasteryStatus[] MateryLv;
    [SerializeField]
    private Image BigStand;
    [SerializeField]
    private SkillController SkillWindow;
    [SerializeField]
    private UnityEngine.Events.UnityEvent OnFadeBack;

    [Header("簡易表示用")]
    [SerializeField]
    private GameObject[] ShowObjects;
    [SerializeField]
    private GameObject[] HideObjects;
    [SerializeField]
    private Image BG;

    /// <summary>
    /// Index must be set first because every Data read below goes through it.
    /// </summary>
    public void SetData(int index)
    {
        Index = index;

        Name.text = Data.Name;
        Job.text = Data.Job;
        Gender.text = Data.Gender ? "男" : "女";
        Stand.sprite = Data.Stand;
        BigStand.sprite = Data.Stand;
        // TypeId 1 gives "Type A", 2 gives "Type B", and so on, by offsetting from the character
        // 'A'.
        Type.text = $"Type {(char)('A' - 1 + Data.TypeId)}";
        Flaver.text = Data.Flaver;

        BattlePower.SetData(Data.BattlePower, 999);
        HP.SetData(Data.HP, AllyData.MaxHP);
        WP.SetData(Data.WP, AllyData.MaxWP);
        SP.text = string.Format(" {0}/{1}", Data.SP, Data.MaxSP);
        Attack.SetData(Data.Attack, 999);
        Diffence.SetData(Data.Diffence, 999);
        // Zero or positive values get "+"; the sign is written separately and the absolute value
        // goes to RichBlankFill with width 2. An EquipDodge of -5 becomes "-" followed by the
        // filled 5 and "%".
        Dodge.text = string.Format("{0}{1}%", (0 <= Data.EquipDodge) ? "+" : "-",
            CustomText.RichBlankFill(Mathf.Abs(Data.EquipDodge), 2));

        STR.SetData(Data.STR, Data.MaxSTR, Data.BaseSTR);
        DEX.SetData(Data.DEX, Data.MaxDEX, Data.BaseDEX);
        AGI.SetData(Data.DisplayAGI, Data.MaxAGI, Data.BaseAGI);
        VIT.SetData(Data.VIT, Data.MaxVIT, Data.BaseVIT);
        WIL.SetData(Data.WIL, Data.MaxWIL, Data.BaseWIL);
        LUC.SetData(Data.LUC, Data.MaxLUC, Data.BaseLUC);
        STR.ShowGrowth(Data.GrowthSTR);
        DEX.ShowGrowth(Data.GrowthDEX);
        AGI.ShowGrowth(Data.GrowthAGI);
        VIT.ShowGrowth(Data.GrowthVIT);
        WIL.ShowGrowth(Data.GrowthWIL);
        LUC.ShowGrowth(Data.GrowthLUC);

        Weapon.SetData(Data.WeaponIndex);
        Armor.SetData(Data.ArmorIndex, ConstValue.ItemType.Armor);
        // The loop length comes from the ally's accessory slots, so the Accessorys array needs at
        // least that many elements.
        for (int i = 0; i < Data.AccessoryIndex.Length; i++)
        {
            Accessorys[i].SetData(Data.AccessoryIndex[i], ConstValue.ItemType.Accessory);
        }
        Critical.text = string.Format("{0}{1}%", (0 <= Data.Weapon.Critical) ? "+" : "-",
            CustomText.RichBlankFill(Mathf.Abs(Data.Weapon.Critical), 2));
        Hit.text = string.Format("{0}{1}%", (0 <= Data.Weapon.Hit) ? "+" : "-",
            CustomText.RichBlankFill(Mathf.Abs(Data.Weapon.Hit), 2));
        Weight.text = string.Format("{0}", CustomText.RichBlankFill(Data.Weight, 3));

        // Mastery entry 0 is skipped, matching ShowSkill, which opens no list for mastery 0.
        // MateryLv[0] shows Data.MasteryLv[1], so the ally's arrays need MateryLv.Length + 1
        // entries.
        for (int i = 0; i < MateryLv.Length; i++)
        {
            MateryLv[i].SetData(Data.MasteryLv[1 + i]);
            MateryLv[i].ShowGrowth(Data.GrowthMastery[1 + i]);
        }

        // Activation comes last so the screen becomes visible only with its texts already filled.
        gameObject.SetActive(true);
    }

    public void FadeBack()
    {
        // OnFadeBack runs as the callback of the scene fade.
        SceneController.Instance.FadeInOut(OnFadeBack.Invoke, true);
    }

    public void ClearIcon()
    {
        if (Icon != null)
        {
            // With no StatusController, the frame is always turned off. Otherwise it stays lit
            // when the icon is the controller's selected icon or its Acquisition is listed in
            // DustIndex. The Icon reference is dropped in every case.
            if (StatusController.Instance == null
                || ((StatusController.Instance.SelectIcon != Icon)
                && (!StatusController.Instance.DustIndex.Contains(Icon.Acquisition))))
            {
                Icon.SelectFrame.enabled = false;
            }
            Icon = null;
        }
    }

    /// <summary>
    /// Redraws only the panels that equipment affects, comparing the preview copy against the live
    /// Data. Growth ranks, names and mastery levels keep what SetData drew.
    /// </summary>
    private void ChangeEquip(AllyData copy)
    {
        // The third argument hands the current value to ComparisonStatus alongside the previewed
        // one.
        BattlePower.SetData(copy.BattlePower, 999, Data.BattlePower);
        HP.SetData(copy.HP, AllyData.MaxHP, Data.HP);
        WP.SetData(copy.WP, AllyData.MaxWP, Data.WP);
        Attack.SetData(copy.Attack, 999, Data.Attack);
        Diffence.SetData(copy.Diffence, 999, Data.Diffence);

        // Equal values print plainly. A higher preview is wrapped by StatusUp with ▲ and the gain,
        // and a lower one by StatusDown with ▼ and the loss. Going from 3 to 7 prints "+", the
        // filled 7, "% ▲ 4".
        if (copy.EquipDodge == Data.EquipDodge)
        {
            Dodge.text = string.Format("{0}{1}%", (0 <= copy.EquipDodge) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.EquipDodge), 2));
        }
        else if (Data.EquipDodge < copy.EquipDodge)
        {
            Dodge.text = ConstValue.StatusUp(string.Format("{0}{1}% ▲ {2}", (0 <= copy.EquipDodge) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.EquipDodge), 2), copy.EquipDodge - Data.EquipDodge));
        }
        else
        {
            Dodge.text = ConstValue.StatusDown(string.Format("{0}{1}% ▼ {2}", (0 <= copy.EquipDodge) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.EquipDodge), 2), Data.EquipDodge - copy.EquipDodge));
        }

        // Only the current stat comes from the copy; the max and base values stay those of the
        // live ally.
        STR.SetData(copy.STR, Data.MaxSTR, Data.BaseSTR);
        DEX.SetData(copy.DEX, Data.MaxDEX, Data.BaseDEX);
        AGI.SetData(copy.DisplayAGI, Data.MaxAGI, Data.BaseAGI);
        VIT.SetData(copy.VIT, Data.MaxVIT, Data.BaseVIT);
        WIL.SetData(copy.WIL, Data.MaxWIL, Data.BaseWIL);
        LUC.SetData(copy.LUC, Data.MaxLUC, Data.BaseLUC);

        if (copy.Weapon.Critical == Data.Weapon.Critical)
        {
            Critical.text = string.Format("{0}{1}%", (0 <= copy.Weapon.Critical) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.Weapon.Critical), 2));
        }
        else if (Data.Weapon.Critical < copy.Weapon.Critical)
        {
            Critical.text = ConstValue.StatusUp(string.Format("{0}{1}% ▲ {2}", (0 <= copy.Weapon.Critical) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.Weapon.Critical), 2), copy.Weapon.Critical - Data.Weapon.Critical));
        }
        else
        {
            Critical.text = ConstValue.StatusDown(string.Format("{0}{1}% ▼ {2}", (0 <= copy.Weapon.Critical) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.Weapon.Critical), 2), Data.Weapon.Critical - copy.Weapon.Critical));
        }

        if (copy.Weapon.Hit == Data.Weapon.Hit)
        {
            Hit.text = string.Format("{0}{1}%", (0 <= copy.Weapon.Hit) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.Weapon.Hit), 2));
        }
        else if (Data.Weapon.Hit < copy.Weapon.Hit)
        {
            Hit.text = ConstValue.StatusUp(string.Format("{0}{1}% ▲ {2}", (0 <= copy.Weapon.Hit) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.Weapon.Hit), 2), copy.Weapon.Hit - Data.Weapon.Hit));
        }
        else
        {
            Hit.text = ConstValue.StatusDown(string.Format("{0}{1}% ▼ {2}", (0 <= copy.Weapon.Hit) ? "+" : "-",
                CustomText.RichBlankFill(Mathf.Abs(copy.Weapon.Hit), 2), Data.Weapon.Hit - copy.Weapon.Hit));
        }

        // The colours are reversed here: more weight goes through StatusDown. Going from 20 to 25
        // prints the filled 25 then "▼ 5".
        if (copy.Weight == Data.Weight)
        {
            Weight.text = string.Format("{0}", CustomText.RichBlankFill(Data.Weight, 3));
        }
        else if (Data.Weight < copy.Weight)
        {
            Weight.text = ConstValue.StatusDown(string.Format("{0} ▼ {1}", CustomText.RichBlankFill(copy.Weight, 3), copy.Weight - Data.Weight));
        }
        else
        {
            Weight.text = ConstValue.StatusUp(string.Format("{0} ▲ {1}", CustomText.RichBlankFill(copy.Weight, 3), Data.Weight - copy.Weight));
        }
    }

    /// <summary>
    /// 新装備に変更した時の変動
    /// </summary>
    public void WhenChangedWeapon(int haveIndex)
    {
        // The preview works on the object returned by Data.Copy with one slot replaced, and
        // ChangeEquip only writes the screen texts.
        AllyData copy = Data.Copy();
        copy.WeaponIndex = haveIndex;
        ChangeEquip(copy);
    }

    public void WhenChangedArmor(int haveIndex)
    {
        AllyData copy = Data.Copy();
        copy.ArmorIndex = haveIndex;
        ChangeEquip(copy);
    }

    public void WhenChangedAccessory(int haveIndex, int index)
    {
        AllyData copy = Data.Copy();
        // index selects which accessory slot of the copy is replaced.
        copy.AccessoryIndex[index] = haveIndex;
        ChangeEquip(copy);
    }

    public void ShowSkill(int type)
    {
        // type is the integer value of ConstValue.MasteryType, as wired from the UI.
        ConstValue.MasteryType mastery = (ConstValue.MasteryType)type;
        var targetSkills = new System.Collections.Generic.List<ActData>();
        // The Enemy (0) mastery opens no skill list.
        if (mastery == ConstValue.MasteryType.Enemy)
        {
            return;
        }
        // Collects every skill of that mastery and orders it by SortNo before opening the list at
        // its first page.
        foreach (var item in StatusController.Instance.SkillDatas.Values)
        {
            if (item.Mastery == mastery) targetSkills.Add(item);
        }
        targetSkills.Sort((a, b) => a.SortNo.CompareTo(b.SortNo));
        SkillWindow.Show(targetSkills);
    }

    /// <summary>
    /// 成長値からランクスプライトを取得する
    /// </summary>
    public Sprite GetRankSprite(int growth)
    {
        // Thresholds step down by 10 from 90. A growth of 75 fails 90 and 80 but passes 70, giving
        // RankSprites[2]. Anything below 30, negatives included, gets RankSprites[7], so the array
        // needs eight sprites.
        if (growth >= 90)
        {
            return RankSprites[0];
        }
        else if (growth >= 80)
        {
            return RankSprites[1];
        }
        else if (growth >= 70)
        {
            return RankSprites[2];
        }
        else if (growth >= 60)
        {
            return RankSprites[3];
        }
        else if (growth >= 50)
        {
            return RankSprites[4];
        }
        else if (growth >= 40)
        {
            return RankSprites[5];
        }
        else if (growth >= 30)
        {
            return RankSprites[6];
        }
        else
        {
            return RankSprites[7];
        }
    }

    public void Help()
    {
        // Opens a message window formatted for the long, left-aligned help text.
        var message = WindowManager.Instance.CreateWindow(WindowManager.Window.Message);
        var messageWindow = message.GetComponent<MessageWindow>();
        messageWindow.Alignment = TextAnchor.MiddleLeft;
        messageWindow.FontSize = 24;
        messageWindow.TextWidth = 600;
        messageWindow.Message = "<color=#ff6300ff>戦　力</color>：ＨＰ、ＷＰ、ちから、器用さ、素早さ、体力、精神力、うん、武器Lvの合計値を特殊計算した値\r\n<color=#ff6300ff>Ｈ　Ｐ</color>：ヒットポイント。バトル中０になると倒れる\r\n<color=#ff6300ff>Ｗ　Ｐ</color>：技ポイント。技を出すときに消費する\r\n<color=#ff6300ff>Ｓ　Ｐ</color>：賞味期限ポイント。０になると廃棄処分（キャラロスト）される\r\n<color=#ff6300ff>攻撃力</color>：敵に与えるダメージに関する値\r\n<color=#ff6300ff>守備力</color>：敵から受けるダメージ軽減率に関する値\r\n<color=#ff6300ff>回避率</color>：装備によって補正される敵の攻撃を回避する確率\r\n<color=#ff6300ff>ちから</color>：剣、斧、槍の威力に影響、体術の威力に１．２倍影響、小剣と弓の威力に半分影響\r\n<color=#ff6300ff>器用さ</color>：クリティカルの出やすさ、命中に影響、小剣と弓の威力に半分影響\r\n<color=#ff6300ff>素早さ</color>：行動順、回避に影響、体術の威力に少し影響\r\n<color=#ff6300ff>体　力</color>：ＨＰの上がりやすさと上がり幅、守備力に影響、回避に僅かに影響\r\n<color=#ff6300ff>精神力</color>：ＷＰの上がりやすさと上がり幅に影響、技の閃きやすさ、クリティカルの出やすさに少し影響、回避に僅かに影響\r\n<color=#ff6300ff>う　ん</color>：回避、クリティカルの出やすさに影響、回避、命中に少し影響\r\n<color=#ff6300ff>成長力</color>：能力アップのしやすさ。Ｓが最も高く、Ａ→Ｇの順に低くなる\r\n<color=#ff6300ff>補　正</color>：装備による各ステータスの増減値。＋または－で表示\r\n<color=#ff6300ff>武器Lv</color>：体術＋武器５種の熟練度。装備武器に応じて、高いほど攻撃力が増加";
        (message.GetComponent<MessageWindow>().transform.GetChild(0) as RectTransform).anchoredPosition
            = Vector2.zero;
    }

    public void SimpleShowStatus(int index, StatusIcon icon)
    {
        // Scale zero keeps the screen invisible while it is filled, without deactivating it.
        transform.localScale = Vector3.zero; //ステータス情報を表示する際に少し見えちゃうので、うまく行くまで隠しておく

        // Activating before ShowStatus makes its activeSelf check take the direct refresh path
        // rather than the loading scene.
        gameObject.SetActive(true);
        IsSimpleShowStatus = true;
        ShowStatus(index, icon);
        SelectableController.IsPress = true;

        // Waits two end-of-frame steps before restoring scale and clearing IsPress.
        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(2, () =>
        {
            transform.localScale = Vector3.one;
            SelectableController.IsPress = false;
        }));
    }

    /// <summary>
    /// Write-only switch between the compact and full layouts. True shows ShowObjects, hides
    /// HideObjects and sets the background alpha to 0.5; false reverses both lists and restores
    /// alpha 1.
    /// </summary>
    public bool IsSimpleShowStatus
    {
        set
        {
            foreach (GameObject showObject in ShowObjects)
            {
                showObject.SetActive(value);
            }
            foreach (GameObject hideObject in HideObjects)
            {
                hideObject.SetActive(!value);
            }
            var color = BG.color;
            color.a = value ? 0.5f : 1f;
            BG.color = color;
        }
    }
}
