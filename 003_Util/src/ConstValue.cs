public static class ConstValue
{
    /// <summary>
    /// 通知種別
    /// </summary>
    public enum Notification
    {
        /// <summary>
        /// スタミナ回復通知
        /// </summary>
        HealStamina = 1,
    }

    /// <summary>
    /// 課金種別
    /// </summary>
    public enum Purchase
    {
        /// <summary>
        /// Values run implicitly from 0 in declaration order. Inserting or reordering shifts the
        /// number of every later entry.
        /// </summary>
        PremiumGatha,
        StaminaAndSP,
        HaveAllyCount,
        MovieOff,
        PremiumGatha10
    };

    /// <summary>
    /// タスクキー
    /// </summary>
    public enum TaskKey
    {
        /// <summary>
        /// Numbered implicitly from 0, so reordering changes every later key's value.
        /// </summary>
        MapInitialize,
        LoadDictionary,
        LoadArchive,
        GameInitialize,
        GetStoreVersion,
        GetNtp,
        LoadLoginBonus,
        LoadStatus,
        DisplayStatus,
        ChangeFormation,
        Gatha,
        Story,
        Tips,
        TurnProgress,
        CombinationCutIn
    };

    /// <summary>
    /// 武器タイプ
    /// </summary>
    public enum MasteryType
    {
        /// <summary>
        /// 敵用
        /// </summary>
        Enemy,

        /// <summary>
        /// 素手
        /// </summary>
        MartialArts,

        /// <summary>
        /// 剣
        /// </summary>
        Sword,

        /// <summary>
        /// 斧
        /// </summary>
        Ax,

        /// <summary>
        /// 槍
        /// </summary>
        Spear,

        /// <summary>
        /// 短剣
        /// </summary>
        Dagger,

        /// <summary>
        /// 弓
        /// </summary>
        Bow
    };

    /// <summary>
    /// アイテム種別
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// 食券
        /// </summary>
        Ticket = 1,

        /// <summary>
        /// 武器
        /// </summary>
        Weapon,

        /// <summary>
        /// 防具
        /// </summary>
        Armor,

        /// <summary>
        /// 装飾品
        /// </summary>
        Accessory
    }

    /// <summary>
    /// 難易度
    /// </summary>
    public enum Difficulty : byte
    {
        /// <summary>
        /// ノーマル
        /// </summary>
        Normal,

        /// <summary>
        /// ハードコア
        /// </summary>
        Hard
    };

    public const int PartyMax = 6;
    public const string AppName = "おかずサーガ";
    public const string TicketName = "食券";
    /// <summary>
    /// Placeholder shown for locked stages, unowned formations and allies not yet met.
    /// </summary>
    public const string Unknow = "？？？？？？？？";
    public const string Get = "を入手しました";

    /// <summary>
    /// Enemy and any value not listed give an empty string.
    /// </summary>
    public static string ToDisplayString(this MasteryType type)
    {
        switch ( type )
        {
            case MasteryType.MartialArts:
                return "体術";
            case MasteryType.Sword:
                return "剣";
            case MasteryType.Ax:
                return "斧";
            case MasteryType.Spear:
                return "槍";
            case MasteryType.Dagger:
                return "小剣";
            case MasteryType.Bow:
                return "弓";
            default:
                return "";
        }
    }

    /// <summary>
    /// Any value other than Normal or Hard gives an empty string.
    /// </summary>
    public static string ToDisplayString(this Difficulty type)
    {
        switch ( type )
        {
            case Difficulty.Normal:
                return "ノーマル";
            case Difficulty.Hard:
                return "ハードコア";
        }

        return "";
    }

    /// <summary>
    /// Wraps the text in a rich-text color tag, blue here and red in StatusDown. For example,
    /// StatusUp("5") gives "&lt;color=#0000ffff&gt;5&lt;/color&gt;".
    /// </summary>
    public static string StatusUp(string param) => string.Format("<color=#0000ffff>{0}</color>", param);

    public static string StatusDown(string param) => string.Format("<color=#ff0000ff>{0}</color>", param);
}
