/*
 * Holds one damage roll's damage and its IsHit, IsCritical, IsWeek flags.
 */
using System;

/// <summary>
/// ダメージ算出で使用するデータクラス
/// </summary>
[Serializable]
public class DamageResult
{
    public bool IsHit;
    public bool IsCritical;
    public bool IsWeek;
    public int Damage;
}
