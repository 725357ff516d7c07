/*
 * Binds one ally's battle data to its on-screen pieces (stand sprite, HP/WP status panel, face
 * portrait and SP pip animators) and derives its combat figures from stats, mastery levels and
 * equipment. Load runs the base Unit load first, then takes the stand and status objects at the
 * formation position from BattleController; Damage, PaymentCost and ShowChangeParam all rely on
 * those references, so Load must have succeeded before they are called. PaymentCost changes WP and
 * refreshes the gauge and text, while PaymentCostSimulate changes only the stored number. Damage
 * to a living ally goes through the base class, but once the ally is dead, later hits remove SP
 * pips instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine.EventSystems;

using Util.Singleton;
using Util.Guage;
using Util.Sounds;


public class Ally : Unit
{
    [SerializeField]
    private Image Face;

    [SerializeField]
    private Animator FaceAnime;

    /// <summary>
    /// One animator per SP point. Load activates the first SP entries and Damage fires "Brake" on
    /// the broken ones, so the array needs at least as many entries as the largest SP value.
    /// </summary>
    [SerializeField]
    private Animator[] SPGuage;

    [SerializeField]
    private Text BattlePowerText;

    [SerializeField]
    private Text NameText;

    [SerializeField]
    private Image Brank;

    public override TeamType Team => TeamType.Ally;

    public StandAllyStatus StandStatus { get; private set; }

    /// <summary>
    /// Both gauges belong to the status panel, so they stay unavailable until Load assigns
    /// StandStatus.
    /// </summary>
    protected override Util.Guage.LineGuage _HPGuage => StandStatus.HPGuage;

    Util.Guage.LineGuage WPGuage => StandStatus.WPGuage;


    public AllyData _AllyData => (AllyData)Data;

    public NowAllyData _NowAllyData => (NowAllyData)NowData;

    /// <summary>
    /// Returns false without touching any UI when the base load fails. Every id in Data.SkillList
    /// must be a key in actDatas, or the skill filter below throws.
    /// </summary>
    public bool Load(UnitData data, Dictionary<int, ActData> actDatas, FormationParameterData formationData, NowAllyData nowData)
    {
        if (Load(data, actDatas, nowData))
        {
            AllyData allyData = _AllyData;

            NowAllyData _nowAllyData = _NowAllyData;
            // Shows exactly SP pips from index 0; for example, SP 3 activates entries 0, 1 and 2
            // and leaves the rest as they were.
            for (int i = 0; i < _nowAllyData.SP; i++)
            {
                SPGuage[i].gameObject.SetActive(true);
            }

            // formationData.Position indexes both the stand array and the status panel array, so
            // the two always come from the same slot.
            StandAnime = BattleController.Instance.AllyStand[formationData.Position];
            StandAnime.gameObject.SetActive(true);
            StandAnime._Image.sprite = data.Stand;
            StandAnime.SetDown(allyData.Down);
            StandAnime.Team = Team;

            StandStatus = BattleController.Instance.AllyStandStatus[formationData.Position];
            StandStatus.gameObject.SetActive(true);
            _HPGuage.Init(NowData.HP, Data.HP);
            WPGuage.Init(_nowAllyData.WP, allyData.WP);
            StandStatus.SetHPText(NowData.HP);
            StandStatus.SetWPText(_nowAllyData.WP);


            Face.gameObject.SetActive(true);
            Face.sprite = allyData.Face;
            Brank.enabled = false;

            // Stored on the data so that EquipAndFormationDodge can add Formation.Dodge later.
            allyData.Formation = formationData;

            // Keeps only the skills whose Mastery matches the equipped weapon type, then orders
            // them by SortNo for display.
            for (int i = 0; i < Data.SkillList.Count; i++)
            {
                if (actDatas[Data.SkillList[i]].Mastery == allyData.Weapon.WeaponType)
                {
                    SkillDatas.Add(actDatas[Data.SkillList[i]]);
                }
            }
            SkillDatas.Sort((a, b) => a.SortNo.CompareTo(b.SortNo));

            NameText.text = Data.Name;
            DisplayBattlePower();

            // An ally that is already dead when loaded is put straight into its dead pose on the
            // stand.
            if (IsDead)
            {
                StandAnime.Dead(false);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// When no current state is passed in, a fresh NowAllyData is built from the ally's base data.
    /// </summary>
    protected override void SetNowData(NowUnitData nowData)
    {
        NowData = nowData ?? new NowAllyData((AllyData)Data);
    }

    /// <summary>
    /// Rebuilds the current state from the base data and the existing current data, and clears the
    /// status-up face flag. Does nothing before Load has set Data.
    /// </summary>
    public void ResetNowData()
    {
        if (Data != null)
        {
            NowData = new NowAllyData(_AllyData, _NowAllyData, false);
            FaceAnime.SetBool("StatusUpState", false);
        }
    }

    /// <summary>
    /// The face flag is raised only when at least one combination is active, so an empty
    /// Combinations list leaves the portrait unchanged.
    /// </summary>
    public void StatusUpEffect()
    {
        if (Data != null && 0 < _NowAllyData.Combinations.Count)
        {
            FaceAnime.SetBool("StatusUpState", true);
        }
    }

    public void SelectionTime()
    {
        FaceAnime.SetTrigger("MyTurn");
        // Command targets are reset according to this ally's weapon type each time its turn
        // starts.
        CommandController.Instance.TargetReset(_AllyData.Weapon.WeaponType);
    }

    public void SelectionComplete()
    {
        FaceAnime.SetTrigger("AtherTurn");
    }

    /// <summary>
    /// Succeeds only when WP stays zero or above after paying. For example, WP 5 with cost 5 leaves
    /// WP 0 and returns true, while cost 6 returns false and changes nothing.
    /// </summary>
    public override bool PaymentCost(short cost)
    {
        if (0 <= _NowAllyData.WP - cost)
        {
            _NowAllyData.WP -= cost;
            WPGuage.SetValue(_NowAllyData.WP);
            StandStatus.SetWPText(_NowAllyData.WP);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Deducts WP with the same rule as PaymentCost but leaves the gauge and text as they are. The
    /// stored WP is still reduced.
    /// </summary>
    public override bool PaymentCostSimulate(short cost)
    {
        if (0 <= _NowAllyData.WP - cost)
        {
            _NowAllyData.WP -= cost;

            return true;
        }
        return false;
    }

    public override bool IsPaymentCost(short cost) => 0 <= _NowAllyData.WP - cost;


    public override void Damage(DamageResult result, System.Action onComplete)
    {

        // The dead state is read before anything changes, so the branch depends on the state at
        // the moment of the hit.
        bool isDead = IsDead;

        if (isDead)
        {
            LogController.Instance.Add(string.Format("{0}のSPに{1}のダメージ", Data.Name, result.Damage));
            StandAnime.Damage.text = string.Format("<color=#ff0000>{0}</color>", result.Damage);

            byte preSP = _NowAllyData.SP;
            // SP is a byte, so damage above the remaining SP is clamped to 0 instead of
            // subtracted. For example, SP 2 with damage 5 gives SP 0.
            if (_NowAllyData.SP < result.Damage)
            {
                _NowAllyData.SP = 0;
            }
            else
            {
                _NowAllyData.SP -= (byte)result.Damage;
            }

            // Breaks the pips between the new and old SP; for example, SP 3 falling to 1 fires
            // "Brake" on pips 1 and 2.
            for (int i = _NowAllyData.SP; i < preSP; i++)
            {
                SPGuage[i].SetTrigger("Brake");
            }

            SoundManager.Instance.PlaySE(SE._3_Hit);

            // The handler removes itself before calling onComplete, so it fires once for this hit
            // and handlers do not pile up across hits.
            void OnCompleteWrapper(float value)
            {
                _HPGuage.OnComplete -= OnCompleteWrapper;

                onComplete();
            }

            _HPGuage.OnComplete += OnCompleteWrapper;
            // HP is not changed in this branch. The gauge is set to the current HP, and its
            // OnComplete event is what leads to the caller's onComplete.
            _HPGuage.SetValue(NowData.HP);
            StandStatus.SetHPText(NowData.HP);
        }
        else
        {
            // The appended handler runs after the caller's own callback. If this hit killed the
            // ally, one SP is removed, its pip breaks and the status panel shows death.
            onComplete += () =>
            {
                if (IsDead)
                {
                    _NowAllyData.SP--;
                    SPGuage[_NowAllyData.SP].SetTrigger("Brake");
                    StandStatus.Dead();
                }
            };
            base.Damage(result, onComplete);
            StandStatus.SetHPText(NowData.HP);
        }
    }

    /// <summary>
    /// Uses the same formula as BattlePower plus Weight times 0.8. The uncapped result is compared
    /// with Data.BattlePower to pick the up, down or plain style, and only the displayed number is
    /// capped at 999. For example, 1020 against a stored 950 shows the up style with 999.
    /// </summary>
    public void DisplayBattlePower()
    {
        if (Data != null)
        {
            float masteryLvSum = 0;
            foreach (var item in _AllyData.MasteryLv)
            {
                masteryLvSum += item;
            }

            // Armor and accessory defence are weighted 1.5 and dodge 0.5, while weapon attack, hit
            // and critical count at face value.
            var equipValue = _AllyData.Weapon.Attack + _AllyData.Weapon.Hit + _AllyData.Weapon.Critical + _AllyData.Armor.Diffence * 1.5f + _AllyData.Armor.Dodge * 0.5f;
            foreach (var item in _AllyData.Accessorys)//パワーに加算
            {
                equipValue += item.Diffence * 1.5f + item.Dodge * 0.5f;
            }
            var value = Mathf.FloorToInt(
           ((_AllyData.HP + _AllyData.WP) / 5f) +
                   NowData.STR +
                   NowData.AGI +
                   NowData.DEX +
                   NowData.VIT +
                   NowData.WIL +
                   NowData.LUC +
                   (masteryLvSum / 6f) +
                   equipValue +
                   _AllyData.Weight * 0.8f +
                   Attack / 10f);

            if (Data.BattlePower < value)
            {
                BattlePowerText.text = ConstValue.StatusUp(string.Format("{0}", Mathf.Min(999, value)));
            }
            else if (value < Data.BattlePower)
            {
                BattlePowerText.text = ConstValue.StatusDown(string.Format("{0}", Mathf.Min(999, value)));
            }
            else
            {
                BattlePowerText.text = string.Format("{0}", Mathf.Min(999, value));
            }
        }
    }

    /// <summary>
    /// Setting true builds the combination bonus text, and setting false hides the frame by scaling
    /// it to zero. If nothing is nonzero, the text is never assigned and whatever was there before
    /// stays.
    /// </summary>
    public bool ShowChangeParam
    {
        set
        {
            if (value)
            {

                if (0 < _NowAllyData.Combinations.Count)
                {
                    StringBuilder stringBuilder = new StringBuilder();

                    // Entries are separated by a full-width space, and a line break goes before
                    // the 4th and 7th entry, which gives rows of three.
                    var shownCount = 0;
                    // ConceiveBonus is a multiplier; for example, 1.25 becomes 25. Only positive
                    // values are listed.
                    var conceivePer = Mathf.RoundToInt(_NowAllyData.ConceiveBonus * 100 - 100);
                    if (0 < conceivePer)
                    {
                        if (0 < shownCount && shownCount % 3 == 0)
                        {
                            stringBuilder.AppendLine("");
                        }
                        else if (0 < shownCount)
                        {
                            stringBuilder.Append("　");
                        }
                        shownCount++;

                        stringBuilder.Append(BattleController.Instance.ParamText("閃きやすさ", conceivePer));

                    }

                    // Combination percentages compound instead of adding up: STR +10 and +20 give
                    // 1.1 × 1.2 = 1.32, which shows as 32. The other stats subtract 1 before
                    // multiplying by 100, which gives the same result.
                    var strPer = 1f;
                    foreach (var item in _NowAllyData.Combinations)
                    {
                        strPer *= (AppData.Instance.CombinationDatas[item].STR + 100) / 100f;
                    }
                    strPer *= 100;
                    strPer -= 100;

                    var dexPer = 1f;
                    foreach (var item in _NowAllyData.Combinations)
                    {
                        dexPer *= (AppData.Instance.CombinationDatas[item].DEX + 100) / 100f;
                    }
                    dexPer -= 1f;
                    dexPer *= 100;

                    var agiPer = 1f;
                    foreach (var item in _NowAllyData.Combinations)
                    {
                        agiPer *= (AppData.Instance.CombinationDatas[item].AGI + 100) / 100f;
                    }
                    agiPer -= 1f;
                    agiPer *= 100;

                    var vitPer = 1f;
                    foreach (var item in _NowAllyData.Combinations)
                    {
                        vitPer *= (AppData.Instance.CombinationDatas[item].VIT + 100) / 100f;
                    }
                    vitPer -= 1f;
                    vitPer *= 100;

                    var wilPer = 1f;
                    foreach (var item in _NowAllyData.Combinations)
                    {
                        wilPer *= (AppData.Instance.CombinationDatas[item].WIL + 100) / 100f;
                    }
                    wilPer -= 1f;
                    wilPer *= 100;

                    var lucPer = 1f;
                    foreach (var item in _NowAllyData.Combinations)
                    {
                        lucPer *= (AppData.Instance.CombinationDatas[item].LUC + 100) / 100f;
                    }
                    lucPer -= 1f;
                    lucPer *= 100;

                    if (0 != strPer)
                    {
                        if (0 < shownCount && shownCount % 3 == 0)
                        {
                            stringBuilder.AppendLine("");
                        }
                        else if (0 < shownCount)
                        {
                            stringBuilder.Append("　");
                        }
                        shownCount++;

                        stringBuilder.Append(BattleController.Instance.ParamText("ちから", Mathf.RoundToInt(strPer)));
                    }
                    if (0 != dexPer)
                    {
                        if (0 < shownCount && shownCount % 3 == 0)
                        {
                            stringBuilder.AppendLine("");
                        }
                        else if (0 < shownCount)
                        {
                            stringBuilder.Append("　");
                        }
                        shownCount++;

                        stringBuilder.Append(BattleController.Instance.ParamText("器用さ", Mathf.RoundToInt(dexPer)));
                    }
                    if (0 != agiPer)
                    {
                        if (0 < shownCount && shownCount % 3 == 0)
                        {
                            stringBuilder.AppendLine("");
                        }
                        else if (0 < shownCount)
                        {
                            stringBuilder.Append("　");
                        }
                        shownCount++;

                        stringBuilder.Append(BattleController.Instance.ParamText("素早さ", Mathf.RoundToInt(agiPer)));
                    }
                    if (0 != vitPer)
                    {
                        if (0 < shownCount && shownCount % 3 == 0)
                        {
                            stringBuilder.AppendLine("");
                        }
                        else if (0 < shownCount)
                        {
                            stringBuilder.Append("　");
                        }
                        shownCount++;

                        stringBuilder.Append(BattleController.Instance.ParamText("体力", Mathf.RoundToInt(vitPer)));
                    }
                    if (0 != wilPer)
                    {
                        if (0 < shownCount && shownCount % 3 == 0)
                        {
                            stringBuilder.AppendLine("");
                        }
                        else if (0 < shownCount)
                        {
                            stringBuilder.Append("　");
                        }
                        shownCount++;

                        stringBuilder.Append(BattleController.Instance.ParamText("精神力", Mathf.RoundToInt(wilPer)));
                    }
                    if (0 != lucPer)
                    {
                        if (0 < shownCount && shownCount % 3 == 0)
                        {
                            stringBuilder.AppendLine("");
                        }
                        else if (0 < shownCount)
                        {
                            stringBuilder.Append("　");
                        }
                        shownCount++;

                        stringBuilder.Append(BattleController.Instance.ParamText("うん", Mathf.RoundToInt(lucPer)));
                    }

                    if (0 < shownCount)
                    {
                        BattleController.Instance.SetChangeParamText = stringBuilder.ToString();
                    }
                }
            }
            else
            {
                BattleController.Instance.ChangeParamTextFrame.localScale = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// The same terms as DisplayBattlePower without the Weight term, and with no 999 cap.
    /// </summary>
    public override int BattlePower
    {
        get
        {
            float masteryLvSum = 0;
            foreach (var item in _AllyData.MasteryLv)
            {
                masteryLvSum += item;
            }

            var equipValue = _AllyData.Weapon.Attack + _AllyData.Weapon.Hit + _AllyData.Weapon.Critical + _AllyData.Armor.Diffence * 1.5f + _AllyData.Armor.Dodge * 0.5f;
            foreach (var item in _AllyData.Accessorys)//パワーに加算
            {
                equipValue += item.Diffence * 1.5f + item.Dodge * 0.5f;
            }
            return Mathf.FloorToInt(
           ((_AllyData.HP + _AllyData.WP) / 5f) +
                   NowData.STR +
                   NowData.AGI +
                   NowData.DEX +
                   NowData.VIT +
                   NowData.WIL +
                   NowData.LUC +
                   (masteryLvSum / 6f) +
                   equipValue +
                   Attack / 10f);
        }
    }

    /// <summary>
    /// The integer arithmetic runs left to right and truncates at each division. Martial arts with
    /// STR 10, AGI 5 and mastery 20 gives (1200 + 100) × 20 / 10 / 100 = 26. The default case with
    /// STR 10, weapon attack 15 and mastery 20 gives 25 × 20 / 10 = 50.
    /// </summary>
    public override int Attack
    {
        get
        {
            AllyData allyData = _AllyData;
            NowAllyData nowData = _NowAllyData;

            switch (allyData.Weapon.WeaponType)
            {
                case ConstValue.MasteryType.MartialArts:
                    return (nowData.STR * 120 + nowData.AGI * 20) * allyData.MasteryLv[(int)allyData.Weapon.WeaponType] / 10 / 100;
                case ConstValue.MasteryType.Ax:
                case ConstValue.MasteryType.Sword:
                    // Two-handed axes and one-handed swords share this formula; weapon attack counts
                    // double.
                    return (nowData.STR + nowData.DEX + allyData.Weapon.Attack * 2) * allyData.MasteryLv[(int)allyData.Weapon.WeaponType] / 10 / 2;
                default:
                    return (nowData.STR + allyData.Weapon.Attack) * allyData.MasteryLv[(int)allyData.Weapon.WeaponType] / 10;
            }
        }
    }
    /// <summary>
    /// VIT divided by 5, plus the armor's and each accessory's defence, all unweighted, unlike the
    /// battle power formula.
    /// </summary>
    public override float Diffence
    {
        get
        {
            float _diffence = (NowData.VIT / 5f) + _AllyData.Armor.Diffence;
            foreach (ArmorData item in _AllyData.Accessorys)
            {
                _diffence += item.Diffence;
            }

            return _diffence;
        }
    }
    /// <summary>
    /// LUC / 0.2 is LUC times 5; for example, DEX 10, LUC 4 and mastery 10 give 10 + 20 + 8 = 38.
    /// </summary>
    public override int Hit => Mathf.FloorToInt(NowData.DEX + (NowData.LUC / 0.2f) + _AllyData.MasteryLv[(int)_AllyData.Weapon.WeaponType] * 0.8f);
    public override int Critical => Mathf.FloorToInt(NowData.DEX + NowData.WIL * 0.3f + NowData.LUC * 0.2f + _AllyData.Weapon.Critical);
    /// <summary>
    /// Mastery 25 in the equipped weapon type gives 2 + 1 = 3.
    /// </summary>
    public override float CriticalBonus => 2 + _AllyData.MasteryLv[(int)_AllyData.Weapon.WeaponType] / 25f;
    /// <summary>
    /// Sums armor, accessory and formation dodge in a short. Formation is only set by Load, so this
    /// relies on Load having run.
    /// </summary>
    public override int EquipAndFormationDodge
    {
        get
        {
            short dodge = _AllyData.Armor.Dodge;

            foreach (ArmorData accessory in _AllyData.Accessorys)
            {
                dodge += accessory.Dodge;
            }

            dodge += _AllyData.Formation.Dodge;

            return dodge;
        }
    }
    public override int EquipHit => _AllyData.Weapon.Hit;
}
