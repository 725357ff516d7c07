/*
 * Abstract base for a battle participant on the ally or enemy team. It holds the static UnitData
 * and the mutable NowUnitData, and it applies incoming damage. Load stores the data and lets the
 * subclass set up its current data. Damage changes HP, logs the hit or miss, and waits for the HP
 * gauge to finish animating before it handles death and calls back. Subclasses supply the cost
 * checks and most combat stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Util.Guage;
using Util.Sounds;
using Util.Singleton;

public abstract class Unit : MonoBehaviour
{
    public enum TeamType
    {
        Ally,
        Enemy,
    }

    public abstract TeamType Team { get; }

    public UnitData Data { get; private set; }
    [NonSerialized] public NowUnitData NowData;
    public readonly List<ActData> SkillDatas = new List<ActData>();
    [SerializeField] LineGuage HPGuage;
    public Stand StandAnime;
    [SerializeField] protected GameObject StatusParent;
    protected virtual LineGuage _HPGuage => HPGuage;

    protected abstract void SetNowData(NowUnitData nowData);
    public abstract bool PaymentCost(short cost);
    public abstract bool PaymentCostSimulate(short cost);
    public abstract bool IsPaymentCost(short cost);

    /// <summary>
    /// Returns false and changes nothing when data is null. Otherwise SetNowData runs before the
    /// status UI is shown.
    /// </summary>
    public virtual bool Load(UnitData data, Dictionary<int, ActData> actDatas, NowUnitData nowData)
    {
        if (data == null) return false;
        Data = data;

        SetNowData(nowData);

        StatusParent.SetActive(true);

        return true;
    }

    public bool IsActionable => !IsDead;
    /// <summary>
    /// A unit with no current data counts as dead, so IsActionable is false until NowData has been
    /// set.
    /// </summary>
    public bool IsDead => NowData == null || !(NowData.HP > 0);
    public bool IsDiffence { get; set; }

    public virtual void Damage(DamageResult result, Action onComplete)
    {
        if (result.IsHit)
        {
            DamageSimulate(result.Damage);
            // A hit whose damage is zero or less is logged as deflected instead of as damage
            // taken.
            LogController.Instance.Add($"{(result.IsCritical ? "クリティカル！" : "")}{Data.Name}{(result.Damage <= 0 ? "への攻撃は弾かれた..." : $"に{result.Damage}のダメージ")}");
            StandAnime.Damage.text = result.Damage.ToString();
            SoundManager.Instance.PlaySE(SE._3_Hit, false, 0f, false);

            // Critical takes priority over Week, so at most one flash trigger fires per hit.
            if (result.IsCritical)
            {
                BattleController.Instance.Flash.SetTrigger("Critical");
            }
            else if (result.IsWeek)
            {
                BattleController.Instance.Flash.SetTrigger("Week");
            }
        }
        else
        {
            LogController.Instance.Add($"Miss!!");
            StandAnime.Damage.text = "Miss!!";
        }

        // The handler is declared as null first so the lambda can unsubscribe itself. That keeps
        // it to a single call per Damage, and the death check runs before the caller's onComplete.
        Action<float> onCompleteWrapper = null;
        onCompleteWrapper = (value) =>
        {
            _HPGuage.OnComplete -= onCompleteWrapper;
            if (IsDead)
            {
                StandAnime.Dead(true);
                LogController.Instance.Add($"{Data.Name}は倒れた");
            }
            onComplete();
        };
        _HPGuage.OnComplete += onCompleteWrapper;

        _HPGuage.SetValue(NowData.HP);
    }
    public void DamageSimulate(int damage)
    {
        NowData.HP -= damage;
        if (IsDead)
        {
            // HP is clamped to 0 once it drops to 0 or below, so the gauge and later checks never
            // see a negative value.
            NowData.HP = 0;
        }
    }

    public abstract int BattlePower { get; }

    public abstract int Attack { get; }
    public abstract float Diffence { get; }
    public abstract int Hit { get; }
    /// <summary>
    /// Example: AGI 50, VIT 20, WIL 30 and LUC 10 give floor(20 + 2 + 6 + 3) = 31.
    /// </summary>
    public int Dodge => Mathf.FloorToInt(NowData.AGI * 0.4f + NowData.VIT * 0.1f + NowData.WIL * 0.2f + NowData.LUC * 0.3f);
    public abstract int Critical { get; }
    public abstract float CriticalBonus { get; }
    public abstract int EquipAndFormationDodge { get; }
    public abstract int EquipHit { get; }
}
