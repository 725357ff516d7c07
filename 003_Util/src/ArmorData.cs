/// <summary>
/// 防具データの設定クラス
/// </summary>
public class ArmorData : EquipData
{
    /// <summary>
    /// 全ての防具を格納したファイル先
    /// </summary>
    public const string ArmorDataPath = "CSV/ArmorData";
    /// <summary>
    /// 全てのアクセサリーを格納したファイル先
    /// </summary>
    public const string AccessorysDataPath = "CSV/AccessoryData";
    
    /// <summary>
    /// 防具の属性 : 
    /// 0.Trinket/アクセサリー
    /// 1.Universal Equipment/汎用装備枠
    /// 2.Arm Equipment/腕装備枠
    /// 3.Leg Equipment/脚装備枠
    /// （以下防具の部位）
    /// 4.Cloth/布
    /// 5.Light Armor/軽鎧
    /// 6.Heavy Armor/重鎧
    /// 7.Skin/皮
    /// 8.Fur/毛皮
    /// </summary>
    public readonly byte Type;
    
    /// <summary>
    /// 守備力
    /// </summary>
    public readonly short Diffence;

    /// <summary>
    /// 回避補正
    /// </summary>
    public readonly short Dodge;

    /// <summary>
    /// 裸装備作成用のコンストラクタ
    /// </summary>
    private ArmorData() : base(0, "－－－－－－－－－", 0, 0, 0, 0, 0, 0, 0, 0, null)
    {
        // The naked placeholder uses the universal type 1, so it never blocks an accessory in the
        // other slot.
        Type = 1;
        Dodge = 0;
    }
    
    /// <summary>
    /// リストから防具::データを作成するコンストラクタ
    /// </summary>
    public ArmorData(System.Collections.Generic.List<string> row) : base(short.Parse(row[(int)ArmorDataColumn.Id]),
        row[(int)ArmorDataColumn.Name], byte.Parse(row[(int)ArmorDataColumn.Rarity]), 
        sbyte.Parse(row[(int)ArmorDataColumn.Weight]),
        sbyte.Parse(row[(int)ArmorDataColumn.STR]), sbyte.Parse(row[(int)ArmorDataColumn.DEX]), sbyte.Parse(row[(int)ArmorDataColumn.AGI]), 
        sbyte.Parse(row[(int)ArmorDataColumn.VIT]), sbyte.Parse(row[(int)ArmorDataColumn.WIL]), sbyte.Parse(row[(int)ArmorDataColumn.LUC]),
        row[(int)ArmorDataColumn.Comment])
    {
        // Columns are read by ArmorDataColumn position, so the CSV column order must match that
        // enum.
        Type = byte.Parse(row[(int)ArmorDataColumn.Type]);
        Diffence = short.Parse(row[(int)ArmorDataColumn.Diffence]);
        Dodge = short.Parse(row[(int)ArmorDataColumn.Dodge]);
    }

    /// <summary>
    /// A new instance on every read, so placeholders are never shared.
    /// </summary>
    public static ArmorData NakedData => new ArmorData();
    
    public enum ArmorDataColumn
    {
        /// <summary>ID</summary>
        Id=0,
        /// <summary>名称</summary>
        Name=1, 
        /// <summary>レア度</summary>
        Rarity=2, 
        /// <summary>属性</summary>
        Type=3, 
        /// <summary>守備力</summary>
        Diffence=4,
        /// <summary>重さ</summary>
        Weight=5,
        /// <summary>回避補正</summary>
        Dodge=6,
        /// <summary>ちから</summary>
        STR=7,
        /// <summary>器用さ</summary>
        DEX=8,
        /// <summary>素早さ</summary>
        AGI=9,
        /// <summary>体力</summary>
        VIT=10,
        /// <summary>精神力</summary>
        WIL=11,
        /// <summary>うん</summary>
        LUC=12,
        /// <summary>コメント</summary>
        Comment=13,
    }
}
