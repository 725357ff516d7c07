/// <summary>
/// 回想データ
/// </summary>
public class ArchiveData
{
	/// <summary>
	/// エリア回想ID
	/// </summary>
	public readonly byte AreaId;
	/// <summary>
	/// タイトル
	/// </summary>
	public string Title;
	/// <summary>
	/// ステージ回想リスト
	/// </summary>
	public System.Collections.Generic.List<ArchiveIndexData> Stages;

	/// <summary>
	/// 操作できるかどうか(おまけ回想の場合は常に掴める)
	/// </summary>
	public bool Interactable;

	/// <summary>
	/// オープニングのデータ
	/// </summary>
	public static ArchiveData OpeningData => new ArchiveData(0, 0, 0, "オープニング", true);

	/// <summary>
	/// エリア回想を定義する
	/// </summary>
	public ArchiveData(byte areaId)
	{	this.AreaId = areaId;
		// Title comes from Area.Names at this id. Interactable stays false here because this
		// constructor never sets it.
		this.Title = Area.Names[this.AreaId];
		this.Stages = new System.Collections.Generic.List<ArchiveIndexData>();
	}

	/// <summary>
	/// 単品のおまけを作る
	/// </summary>
	/// <param name="areaId">おまけID(なんでもいいはず)</param>
	/// <param name="stageId">ステージID</param>
	/// <param name="index">話数</param>
	/// <param name="title">タイトル</param>
	/// <param name="interactable">選択できるか</param>
	private ArchiveData(byte areaId, short stageId, byte index, string title, bool interactable)
	{	this.AreaId = areaId;
		// OpeningData builds a fresh instance through this constructor on every access, with area,
		// stage and index all 0.
		this.Title = title;
		this.Stages = new System.Collections.Generic.List<ArchiveIndexData>();
		// Exactly one stage is added, with the same title and interactable flag as the archive
		// itself.
		this.Stages.Add(new ArchiveIndexData(stageId, index, title, interactable));
		this.Interactable = interactable;
	}
}

/// <summary>
/// ステージ回想データ
/// </summary>
public class ArchiveIndexData
{	/// <summary>
	/// ステージID
	/// </summary>
	public readonly short StageId;
	/// <summary>
	/// 回想話数
	/// </summary>
	public readonly byte Index;
	/// <summary>
	/// タイトル
	/// </summary>
	public readonly string Title;
	/// <summary>
	/// 操作できるかどうか
	/// </summary>
	public readonly bool Interactable;

	/// <summary>
	/// ステージ回想を定義する
	/// </summary>
	/// <param name="stageId">ステージID</param>
	/// <param name="index">話数</param>
	/// <param name="title">タイトル</param>
	/// <param name="interactable">選択可能か</param>
	public ArchiveIndexData(short stageId, byte index, string title, bool interactable)
	{	this.StageId = stageId;
		this.Index = index;
		this.Title = title;
		this.Interactable = interactable;
	}
}
