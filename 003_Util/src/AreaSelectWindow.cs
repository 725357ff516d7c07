/*
 * Shows the stages of one area in a scroll window that grows with its content, up to the height
 * the scroll view had when first opened. Initialize records that height once, stores the area and
 * its title, and starts the base-class load. SetElementDatas fills ElementDatas with the stage IDs
 * for this area. The load callback then waits a frame before CompleteLoad sizes the scroll view
 * and reveals the window. Close scrolls back to the top and hides the window by zeroing its
 * horizontal scale, so the object stays active.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Util;
using Util.UI;
using Util.Coroutines;
using Util.Singleton;
using Util.Layout.Element;

/// <summary>
/// Stageのエリアを表示するUI
/// </summary>
public class AreaSelectWindow : ScrollElementsControllerBase<StageIndex, short>
{	/// <summary>
	/// デフォルトサイズ
	/// </summary>
	private float DefaultSize = -1f;

	/// <summary>
	/// エリア名テキスト
	/// </summary>
	[SerializeField]
	private Text StageName;

	/// <summary>
	/// サイズを更新するレイアウト
	/// </summary>
	[SerializeField, Tooltip("自動生成時にサイズを更新したいLayoutGroup")]
	private RectTransform[] LayoutGroups;

	/// <summary>
	/// スクロールっぽいやつ
	/// </summary>
	[SerializeField]
	private ScrollRect ScrollRect;
	private RectTransform Scroll;

	private int AreaId;

	public void Initialize(int areaId, string name)
	{	// 最大サイズを所得
		// DefaultSize starts at -1 to mean "not measured", so only the first call records the
		// height; later calls would otherwise read the height CompleteLoad already shrank.
		if (this.DefaultSize < 0)
		{	this.Scroll = (RectTransform)this.ScrollRect.transform;
			this.DefaultSize = this.Scroll.sizeDelta.y;
		}

		this.AreaId = areaId;
		this.StageName.text = name;
		// CompleteLoad counts the active children of DeployTo, so it runs one frame after loading
		// finishes rather than inside the callback.
		this.InitLoad(() =>
		{	this.StartCoroutine
			(	// 1frame後に呼ぶ
				CoroutineUtil.WaitForEndOfFrame(1, () => this.CompleteLoad())
			);
		});
	}

	protected override IEnumerator SetElementDatas()
	{	// 1frame待つ
		yield return null;
		{	// ステージを収集
			// Only entry [0] of each StageDatas value decides the area and supplies the ID, so
			// each group adds at most one element.
			foreach (var data in AppData.Instance.StageDatas.Values)
				if (data[0].AreaId == this.AreaId)
					this.ElementDatas.Add(data[0].StageId);
		}

		// ページを更新する
		foreach (var layout in this.LayoutGroups) // プルリフレッシュのサイズを更新
			LayoutRebuilder.MarkLayoutForRebuild(layout);
	}

	/// <summary>
	/// エリア選択Windowを表示
	/// </summary>
	private void CompleteLoad()
	{	float size = 30f; // init
		// Counting stops at the first inactive child, so any active children after it add no
		// height.
		int i = 0;
		for (; i < this.DeployTo.childCount; i++)
		{	if (this.DeployTo.GetChild(i).gameObject.activeSelf)
				size += PageManager.ElementSize;
			else break; // 最初の無効で終了
		}
		// Gaps are one fewer than elements: 3 active children give 30 + 3·ElementSize +
		// 2·SpaceSize. With none active, one SpaceSize is subtracted. The result is capped at
		// DefaultSize, so longer lists scroll instead of growing.
		size += (i - 1) * PageManager.SpaceSize; // ギャップサイズ
		this.Scroll.sizeDelta = new Vector2(
			this.Scroll.sizeDelta.x,
			size < this.DefaultSize ? size : this.DefaultSize
		);

		// 周囲を戻す
		SelectableController.IsPress = false; // ボタン状態をリセット
		
		// エリア選択ウィンドウを開示
		this.transform.localScale = Vector3.one;

		// 表示処理が終わり次第(1frame後)、プルリフレッシュの大きさを更新する
		this.StartCoroutine
		(	CoroutineUtil.WaitForEndOfFrame // 1frame後に
			(	1, () =>	// プルリフレッシュのサイズを更新
				{	foreach(var layout in this.LayoutGroups)
						LayoutRebuilder.MarkLayoutForRebuild(layout);
				}
			)
		);
	}

	public void Close()
	{	// スクロール位置を戻す
		this.ScrollRect.verticalNormalizedPosition = 1; // 1 is the top
		// エリア選択非表示
		this.transform.localScale = new Vector3(0, 1, 1);
	}
}
