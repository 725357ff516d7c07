/*
 * Builds the ally dictionary list. A coroutine starts a cancellable task that reads the ally CSV
 * and adds one DictionaryData per new ally id. It loads face and stand sprites only for allies
 * listed in SaveData.OpenDictionary. ShowBigStand shows a chosen stand sprite in the large view.
 * Instance is set in Start and cleared in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using Util.Coroutines;
using Util.Layout.Element;
using Util.Singleton;
using Util.Tasks;
using static Util.CSVUtil;


/// <summary>一覧を表示するのエレメント</summary>
public class DictionaryElementController : ScrollElementsControllerBase<DictionaryElement, DictionaryData>
{
	/// <summary>インスタンス</summary>
	public static DictionaryElementController Instance;
	[SerializeField]
	private Sprite NoHave;
	[SerializeField]
	private Image BigStand;
	[SerializeField]
	private GameObject BigStandParent;

	private void Start()
	{
		Instance = this;
		InitLoad();
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	protected override IEnumerator SetElementDatas()
	{
		var cancel = new System.Threading.CancellationTokenSource();
		// The task is registered under the LoadDictionary key. The same cancellation source is
		// handed to the CSV load and both sprite loads.
		TaskController.Instance.TaskRun((int)ConstValue.TaskKey.LoadDictionary, cancel, async () =>
		{
			var facePaths = new Dictionary<short, string>();
			var standPaths = new Dictionary<short, string>();
			foreach (var row in SplitRow((await LoadCSVAsync(AllyData.AllyDataPath, cancel)), true))
			{
				var columns = SplitColumn(row, true);
				var allyId = short.Parse(columns[(int)AllyData.AllyDataColumn.AllyId]);
				// Skips ids already in the list, whether repeated in the CSV or left from an
				// earlier load, so each ally appears once.
				if (this.ElementDatas.Exists(e => e.AllyId == allyId)) continue;

				var data = new DictionaryData(columns, this.NoHave);
				this.ElementDatas.Add(data);
				// Paths are gathered only for opened allies, so unopened entries get no face or
				// stand loaded here.
				if (SaveData.Instance.OpenDictionary.Contains(data.AllyId))
				{
					if (!facePaths.ContainsKey(data.AllyId))
						facePaths.Add(data.AllyId, AllyData._FacePath(data.AllyId));

					if (!standPaths.ContainsKey(data.AllyId))
						standPaths.Add(data.AllyId, AllyData._StandPath(data.AllyId));
				}
			}

			// The face and stand loads run one after the other, and each completes before the
			// assignments below.
			var faces = await Util.ResourcesUtil.LoadAsync<short, Sprite>(facePaths, cancel);
			var stands = await Util.ResourcesUtil.LoadAsync<short, Sprite>(standPaths, cancel);
			foreach (var data in this.ElementDatas)
			{
				// A face is assigned only to entries that have none yet. A stand is assigned only
				// when its id was among those loaded.
				if (data.Face == null) data.Face = faces[data.AllyId];
				if (stands.ContainsKey(data.AllyId))
					data.Stand = stands[data.AllyId];
			}
			// The loading overlay fades only after every entry has been visited.
			NowLoadingWindow.Instance.FadeOut();
		});
		// The coroutine ends only when no task is registered under TaskKey.LoadDictionary any more.
		while (TaskController.Instance.TaskDict.ContainsKey((int)ConstValue.TaskKey.LoadDictionary))
		{
			yield return null;
		}
	}

	/// <summary>大スタンドを表示する</summary>
	/// <param name="stand"></param>
	public void ShowBigStand(Sprite stand)
	{
		this.BigStand.sprite = stand;
		this.BigStandParent.SetActive(true);
	}
}
