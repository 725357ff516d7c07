/*
 * Describes one usable action, built either from a CSV row laid out in ActDataColumn order or by
 * the NormalAttack and Diffence factories. Targets are stored as a min–max range. SetTargetCount
 * rolls the actual count for one use, and TargetCountText formats the range for display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static ActData;
using static ConstValue;

/// <summary>使用アクション自体に紐づくデータ</summary>
[Serializable]
public class ActData
{
    /// <summary>
    /// Member order sets the column index the CSV constructor reads, so reordering members changes
    /// which cell each field is parsed from.
    /// </summary>
    public enum ActDataColumn
    {
        Id,
        Name,
        Mastery,
        Target,
        TargetCountMin,
        TargetCountMax,
        Damage,
        Hit,
        Critical,
        Cost,
        SortNo,
        AnimeId,
        EffectId,
        ImageId,
        AnimeSpeed,
        Comment,
    }

    /// <summary>アクションデータのCSVパス</summary>
    public const string ActDataPath = "CSV/ActData";

    /// <summary>
    /// These negative ids belong to the two actions the factories build in code, not to CSV rows.
    /// </summary>
    public const int NormalAttackId = -1;
    public const int DiffenceId = -2;

    public int Id;
    public string Name;

    /// <summary>適合する武器</summary>
    public MasteryType Mastery;

    public short Cost;

    public TargetType Target;
    /// <summary>
    /// These are set only by the CSV constructor and NormalAttack. They are read through
    /// SetTargetCount and TargetCountText.
    /// </summary>
    [SerializeField] private int TargetCountMin, TargetCountMax;

    public int Damage;
    public int Hit;
    public int Critical;

    public int SortNo;

    public AnimeType AnimeId;
    public EffectType EffectId;
    public ImageType ImageId;

    public float AnimeSpeed;

    public string Comment;

    /// <summary>今回のアクションが影響する対象の数</summary>
    public int TargetCount
    {
        // Stays 0 until SetTargetCount runs, so read it only after that call.
        get;
        private set;
    }

    /// <summary>
    /// Every action reports Attack, which is the enum's only member.
    /// </summary>
    public SkillType _SkillType => SkillType.Attack;

    /// <summary>使用時演出</summary>
    public enum AnimeType
    {
        /// <summary>
        /// An empty AnimeId cell in the CSV becomes -1, which is Normal.
        /// </summary>
        Normal = -1,

        Shot,
        AuraWeapon,

        Sagittarius,

        RoundTrip,

        Jump,

        Rotate,

        Swing,

        Tackle,
    }

    /// <summary>エフェクト</summary>
    public enum EffectType
    {
        /// <summary>
        /// An empty EffectId cell becomes -1, which is None.
        /// </summary>
        None = -1,

        ShockWave,

        Bow,

        Aura_Thunder,

        Sagittarius,

        BillionDollar,

        Throw_Ax,

        Target,

        Aura_Fire,

        FireArrow,

        Aura_Dragon,

        Shot_Dragon,

        Heart,

        Shot_Fire,

        Aura_Bird,

        Shot_Bird,

        Shot_Ice,
    }

    /// <summary>表示画像</summary>
    public enum ImageType
    {
        /// <summary>
        /// An empty ImageId cell becomes -1, which is Weapon.
        /// </summary>
        Weapon = -1,
        Kick,
    }

    public enum TargetType
    {
        /// <summary>
        /// Numbering starts at 1, so a CSV value of 0 casts to an unnamed TargetType.
        /// </summary>
        EnemySingle = 1,
        EnemyRandom,
        EnemyAll,
        Self,
    }

    public enum SkillType
    {
        Attack,
    }

    public ActData() { }
    public ActData(List<string> data)
    {
        // Numeric cells without an empty-cell fallback throw FormatException when blank or
        // malformed. A row shorter than the Comment column throws ArgumentOutOfRangeException.
        Id = int.Parse(data[(int)ActDataColumn.Id]);
        Name = string.IsNullOrEmpty(data[(int)ActDataColumn.Name]) ? "攻撃" : data[(int)ActDataColumn.Name];
        Mastery = (MasteryType)int.Parse(data[(int)ActDataColumn.Mastery]);
        Target = (TargetType)int.Parse(data[(int)ActDataColumn.Target]);
        TargetCountMin = int.Parse(data[(int)ActDataColumn.TargetCountMin]);
        TargetCountMax = int.Parse(data[(int)ActDataColumn.TargetCountMax]);
        Damage = int.Parse(data[(int)ActDataColumn.Damage]);
        Hit = int.Parse(data[(int)ActDataColumn.Hit]);
        Critical = int.Parse(data[(int)ActDataColumn.Critical]);
        Cost = short.Parse(data[(int)ActDataColumn.Cost]);
        SortNo = int.Parse(data[(int)ActDataColumn.SortNo]);
        AnimeId = (AnimeType)(string.IsNullOrEmpty(data[(int)ActDataColumn.AnimeId]) ? -1 : int.Parse(data[(int)ActDataColumn.AnimeId]));
        EffectId = (EffectType)(string.IsNullOrEmpty(data[(int)ActDataColumn.EffectId]) ? -1 : int.Parse(data[(int)ActDataColumn.EffectId]));
        ImageId = (ImageType)(string.IsNullOrEmpty(data[(int)ActDataColumn.ImageId]) ? -1 : int.Parse(data[(int)ActDataColumn.ImageId]));
        // An empty cell means speed 1.0. The invariant culture makes the period the decimal
        // separator on every device.
        AnimeSpeed = string.IsNullOrEmpty(data[(int)ActDataColumn.AnimeSpeed]) ? 1.0f : float.Parse(data[(int)ActDataColumn.AnimeSpeed], System.Globalization.CultureInfo.InvariantCulture);
        Comment = data[(int)ActDataColumn.Comment];
    }
    /// <summary>
    /// Builds the default single-target attack for a weapon. Damage, hit and critical are all 100.
    /// The name is the weapon's name, or パンチ for bare hands, and the bow effect is used only for
    /// bows.
    /// </summary>
    public static ActData NormalAttack(WeaponData weapon) => new ActData
    {
        Id = NormalAttackId,
        Name = weapon.Id == WeaponData.BareHandsData.Id ? "パンチ" : weapon.Name,
        Mastery = weapon.WeaponType,
        Cost = 0,
        Target = TargetType.EnemySingle,
        TargetCountMin = 1,
        TargetCountMax = 1,
        Damage = 100,
        Hit = 100,
        Critical = 100,

        AnimeId = AnimeType.Normal,
        EffectId = weapon.WeaponType == MasteryType.Bow ? EffectType.Bow : EffectType.None,
        ImageId = ImageType.Weapon,
        AnimeSpeed = 1.0f,
    };
    /// <summary>
    /// Each access returns a new instance. Unset fields keep the value 0, so the target range is
    /// 0–0 and the three enum ids hold their 0 members rather than the -1 defaults.
    /// </summary>
    public static ActData Diffence => new ActData
    {
        Id = DiffenceId,
        Name = "防御",
        Cost = 0,
        Target = TargetType.Self,
        Damage = 70,
        Hit = 100,
        Critical = 100,
    };

    /// <summary>新たに攻撃数を決める</summary>
    public void SetTargetCount() => TargetCount = TargetCountMin == TargetCountMax ? TargetCountMin : UnityEngine.Random.Range(TargetCountMin, TargetCountMax + 1);

    /// <summary>
    /// Shows one number when min equals max, otherwise a range such as 1 ～ 3. SetTargetCount draws
    /// from the same inclusive range: for 1 and 3 it calls Random.Range(1, 4), which yields 1, 2 or
    /// 3.
    /// </summary>
    public string TargetCountText => TargetCountMin == TargetCountMax ? TargetCountMin.ToString() : $"{TargetCountMin} ～ {TargetCountMax}";
}
