/*
 * Drives a formation-selection screen. ChangeFormation, behind a loading scene, loads missing
 * party stand sprites, builds the element list once from the app's formation data, and selects the
 * saved formation. It then hides the ally list and shows this object. FadeBack swaps the two back.
 * Select redraws the stands and description and saves the choice. A static Instance keeps one
 * controller alive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using Elements = Util.Layout.Element;
using Util;
using Util.UI;
using Util.Scenes;
using Util.Singleton;
using Util.Tasks;
using Util.Arrays;

public class FormationController : Elements.ScrollElementsControllerBase<FormationElement, FormationElementData>
{
	[SerializeField] DualStandArray Stands = null;
	[SerializeField] Text Description = null;
	public FormationElementData NowSelect { get; private set; } = null;
	public static FormationController Instance { get; private set; } = null;

	protected override IEnumerator SetElementDatas() { yield return null; }
	/// <summary>
	/// The first instance becomes Instance, and any later duplicate destroys its own GameObject.
	/// </summary>
	void Awake()
	{
		if (null == Instance) Instance = this;
		else if(Instance != this) Destroy(gameObject);
	}
	public void ChangeFormation()
	{
		var cancel = new CancellationTokenSource();
		TaskController.Instance.TaskRun((int)ConstValue.TaskKey.ChangeFormation, cancel, async() =>
		{
			SceneController.Instance.AddScene(Scene._NowLoading);
			var start = DateTime.Now;
			// Sprites are loaded only for members that have none yet, so repeated visits reuse the
			// ones already loaded.
			foreach (var party in SaveData.Instance.PartyMember)
			{
				if (null != party && null == party.Stand)
				{
					party.Stand = await ResourcesUtil.LoadAsync<Sprite>(party.StandPath, cancel);
				}
			}
			// The list is built only on the first visit, so later visits keep the existing entries
			// and their selection flags.
			if(ArrayUtil.IsNullOrEmpty(ElementDatas))
			{
				var formationDatas = new Dictionary<int, FormationElementData>();
				foreach(var pair in AppData.Instance.FormationDatas)
				{
					// Only the entry whose key matches the saved formation starts selected and
					// becomes NowSelect.
					if(SaveData.Instance.SelectFormation == pair.Key)
					{
						formationDatas.Add(pair.Key, new FormationElementData { Data = pair.Value, IsSelect = true });
						NowSelect = formationDatas[pair.Key];
					}
					else
					{
						formationDatas.Add(pair.Key, new FormationElementData { Data = pair.Value, IsSelect = false });
					}
				}
				ElementDatas = formationDatas.Values.OrderBy(e => e.Data.Id).ToList();
			}
			Select(NowSelect);
			// This pads the loading screen to about 500 ms in total. For example, if loading took
			// 200 ms, it waits 300 ms more.
			await UniTaskUtil.Delay(cancel, 500 - (int)(DateTime.Now - start).TotalMilliseconds);
			StatusController.Instance.AllyListParent.SetActive(false);
			gameObject.SetActive(true);
			StatusController.Instance.SetNowState(StatusController.NowState.ChangeFormation);
			NowLoadingWindow.Instance.FadeOut();
			SaveData.Instance.Save();
			SelectableController.IsPress = false;
		});
	}
    public void FadeBack()
    {
		var cancel = new CancellationTokenSource();
		TaskController.Instance.TaskRun((int)ConstValue.TaskKey.ChangeFormation, cancel, async () =>
		{
			SceneController.Instance.AddScene(Scene._NowLoading);
			await UniTaskUtil.Delay(cancel, 500);
			StatusController.Instance.AllyListParent.SetActive(true);
			gameObject.SetActive(false);
			StatusController.Instance.SetNowState(StatusController.NowState.ShowStatus);
			NowLoadingWindow.Instance.FadeOut();
			SelectableController.IsPress = false;
		});
	}
	public void Select(FormationElementData nowSelect)
	{
		NowSelect = nowSelect;
		for (int i = 0; i < ElementDatas.Count; i++) ElementDatas[i].IsSelect = false;
		nowSelect.IsSelect = true;
		// Every stand is hidden and uncursored first so nothing from the previous formation
		// lingers.
		foreach (var s in Stands)
		{
			s.gameObject.SetActive(false);
			s.TargetCursol.enabled = false;
		}
		foreach (var p in NowSelect.Data.Params)
		{
			// Only positions whose party slot index is non-negative get a stand shown.
			if (0 <= SaveData.Instance.PartyIndex[p.PartyIndex])
			{
				Stands[p.Position].gameObject.SetActive(true);
				Stands[p.Position]._Image.sprite = SaveData.Instance.PartyMember[p.PartyIndex].Stand;
				if(null != StatusController.Instance.SelectIcon && (p.PartyIndex == StatusController.Instance.SelectIcon.PartyIndex))
					Stands[p.Position].TargetCursol.enabled = true;
			}
		}
		Description.text = NowSelect.Data.Comment;
		// Each selection is saved immediately, and the element list is then re-initialised with
		// the updated IsSelect flags.
		Submit();
		InitSetDatas(ElementDatas);
	}
	public void Submit()
	{
		SaveData.Instance.SelectFormation = NowSelect.Data.Id;
		SaveData.Instance.Save();
	}
}
