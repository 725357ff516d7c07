/// <summary>
/// 編成給時使用するデータの設定クラス
/// </summary>
public class FormationElementData
{
    public FormationIndexData Data { get; set; }
    
    /// <summary>
    /// Whether this formation entry is selected, kept beside its index data.
    /// </summary>
    public bool IsSelect { get; set; }
}
