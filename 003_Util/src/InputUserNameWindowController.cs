/*
 * Builds the face picker for the name window. SetElementDatas loads the ally CSV, keeps a face
 * path for each ally ID whose release stage is 0 or cleared, loads those sprites and groups them
 * four to a row. The sprite matching the saved FaceId is passed to InputUserNameWindow.Instance,
 * so that window must have run Start first. Finally the window is shown and the loading object
 * hidden.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Util;
using Util.Layout.Element;

/// <summary>
/// ログイン時のユーザー名登録とかのフレーム
/// </summary>
public class InputUserNameWindowController : ScrollElementsControllerBase<SelectUserFaceElement, List<SelectUserFaceData>>
{
	/// <summary>
	/// ウィンドウの有効
	/// </summary>
	/// <value>Windowの有効状態へ</value>
	public bool IsEnable
	{	set => this.transform.GetChild(0).gameObject.SetActive(value);
	}

	[SerializeField]
	private GameObject Window;
	[SerializeField]
	private GameObject NowLoading;
	[SerializeField]
	private ScrollRect Scroll;

	private void Start() =>
		this.InitLoad();

	protected override IEnumerator SetElementDatas()
	{	Dictionary<short, string> facePaths = new Dictionary<short, string>();

		var csv = Util.CSVUtil.LoadCSVAsync("CSV/AllyBaseData");
		yield return csv;
		foreach (var row in CSVUtil.SplitRow(csv.Current, true))
		{	AllyData data = new AllyData(CSVUtil.SplitColumn(row, true));
			// The first unlocked row for an ally ID supplies its face; later rows for an ID
			// already added are skipped.
			if (!facePaths.ContainsKey(data.AllyId))
				if (data.ReleaseStage == 0 || SaveData.Instance.IsClearStage(data.ReleaseStage))
					facePaths.Add(data.AllyId, data.FacePath);
		}

		var sprites = ResourcesUtil.LoadAsync<short, Sprite>(facePaths);
		yield return sprites;
		int i = 0;
		foreach (var pair in sprites.Current)
		{	if (i % 4 == 0) ElementDatas.Add(new List<SelectUserFaceData>());
			ElementDatas.Last().Add(new SelectUserFaceData(pair.Key, pair.Value));
			if (pair.Key == SaveData.Instance.FaceId)
				InputUserNameWindow.Instance.SetFace(ElementDatas.Last().Last());
			i++;
		}

		// ウィンドウを開示
		this.Window.SetActive(true);
		this.NowLoading.SetActive(false);
	}
}
