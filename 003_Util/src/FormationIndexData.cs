using System.Collections.Generic;

/// <summary>
/// 編成インデックスのデータ
/// </summary>
public class FormationIndexData
{	/// <summary>
	/// CSVのパス
	/// </summary>
	public const string CSVPath = "CSV/FormationIndexData";

	/// <summary>
	/// Index テキスト列
	/// </summary>
	public enum FormationIndexColumn : int
	{	Id = 0, // IDx
		Name = 1, // 名前s
		Comment = 2, // コメントs
	}

	/// <summary>
	/// パーティID
	/// </summary>
	public readonly byte Id;
	/// <summary>
	/// パーティ名
	/// </summary>
	public readonly string Name;
	/// <summary>
	/// コメント
	/// </summary>
	public readonly string Comment;
	/// <summary>
	/// パーティ情報
	/// </summary>
	public readonly FormationParameterData[] Params;

	/// <summary>
	/// debugCSVからデータを作る
	/// </summary>
	public FormationIndexData(List<string> row)
	{	this.Id = byte.Parse(row[(int)FormationIndexColumn.Id]);
		// A row needs at least three columns or indexing throws. Id is parsed as a byte, so it
		// must be 0-255.
		this.Name = row[(int)FormationIndexColumn.Name];
		this.Comment = row[(int)FormationIndexColumn.Comment];

		// Always six slots, none of them filled by this constructor.
		this.Params = new FormationParameterData[ConstValue.PartyMax];
	}
}
