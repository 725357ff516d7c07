/*
 * Builds the archive screen. SetElementDatas fills ElementDatas with the opening entry plus one
 * entry per area, each listing its stages in id order. Start restores the saved scroll position
 * once loading ends. The static ScrollPos outlives each instance, so a position stored by
 * SetScroll on click is restored on the next Start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Layout.Element;
using Util.Singleton;
using Util.Sounds;

/// <summary>
/// ミッションの画面全体の制御
/// </summary>
public class ArchiveElementController : ScrollElementsControllerBase<ArchiveElement, ArchiveData>
{
    [SerializeField]
    ScrollRect Scroll;

    /// <summary>
    /// Normalized vertical scroll position, where 1 is the top of a ScrollRect, so a first visit
    /// starts at the top.
    /// </summary>
    public static float ScrollPos = 1;


    #region 基本処理
    void Start()
    {
        SoundManager.Instance.PlayBGM(BGM.Map1, false);

        InitLoad(() =>
        {
            StartCoroutine(CoroutineUtil.WaitForEndOfFrame(2, () =>
            {
                // スクロールを初期位置へ
                Scroll.verticalNormalizedPosition = ScrollPos;

                NowLoadingWindow.Instance.FadeOut();
            }));
        });
    }
    #endregion

    protected override IEnumerator SetElementDatas()
    {
        yield return null;


        ElementDatas.Add(ArchiveData.OpeningData);

        // エリアごとに分ける
        var Areas = new Dictionary<byte, List<short>>();
        // Groups stage ids by area using the first entry of each stage group, so every group must
        // hold at least one entry. Areas and stages are sorted afterwards, so dictionary order
        // does not matter.
        foreach (var group in AppData.Instance.StageDatas.Values)
        {
            if (!Areas.ContainsKey(group[0].AreaId))
                Areas.Add(group[0].AreaId, new List<short>());
            Areas[group[0].AreaId].Add(group[0].StageId);
        }
        foreach (var item in Areas.OrderBy(e => e.Key))
        {
            ArchiveData area = new ArchiveData(item.Key);

            foreach (var stageId in item.Value.OrderBy(e => e))
            {
                ArchiveIndexData stage = null;
                // A cleared stage with a single entry uses index 0. A cleared stage with several
                // entries uses the index stored in OpenStage, and if OpenStage has none, the stage
                // falls through to the archive check below.
                if (SaveData.Instance.IsClearStage(stageId))
                {
                    if (1 == AppData.Instance.StageDatas[stageId].Count)
                        // 構造的にAチャートの有無から表示ができない
                        stage = new ArchiveIndexData(stageId, 0, AppData.Instance.StageDatas[stageId][0].Name, true);
                    else if (SaveData.Instance.OpenStage.ContainsKey(stageId))
                        // 挑戦
                        stage = new ArchiveIndexData(stageId, SaveData.Instance.OpenStage[stageId], AppData.Instance.StageDatas[stageId][0].Name, true);
                }
                // A stage still unset shows its name only if OldArchive has an index for it;
                // otherwise it appears as a locked entry with the unknown name.
                if (stage == null)
                {
                    // 攻略したか or 挑戦済みかを確認
                    stage = SaveData.Instance.OldArchive.ContainsKey(stageId) ?
                                new ArchiveIndexData(stageId, SaveData.Instance.OldArchive[stageId], AppData.Instance.StageDatas[stageId][0].Name, true) :
                                new ArchiveIndexData(stageId, 0, ConstValue.Unknow, false);

                }

                area.Stages.Add(stage);

                // An area becomes clickable as soon as any one of its stages is clickable.
                if (!area.Interactable && stage.Interactable)
                {
                    // 押せるのが確定したので押せるようにする
                    area.Interactable = true;
                }
            }

            ElementDatas.Add(area);
        }
    }



    /// <summary>
    /// クリック時に行う(Prefab参照用
    /// </summary>
    public void SetScroll()
    {
        SetScroll(Scroll.verticalNormalizedPosition);
    }
    /// <summary>
    /// クリック時に行う
    /// </summary>
    /// <param name="value"></param>
    public void SetScroll(float value)
    {
        ScrollPos = value;
    }
}
