/*
 * Detects which ally combinations fire this turn, applies their stat changes to the allies'
 * current data, and then plays a cut-in sequence for each one. SetCombination checks every
 * combination in AppData against the turn, the boss flag and the ally list. Each combination that
 * fires is stored in Datas, logged and applied to its members. If at least one fired, it starts
 * CutIn as a cancellable task under the CombinationCutIn key. StopCutIn cancels that task, empties
 * Datas and returns the description animator and every cut-in to their idle state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

using Util.Coroutines;
using Util.Sounds;
using Util.Tasks;
using Util.Guage;
using Util.Singleton;

public class CombinationController : SingletonMonoBehaviour<CombinationController>
{
    /// <summary>
    /// Cut-in slots, filled from index 0 upward with one slot per member of the combination being
    /// shown, in the order of BattleController's ally list.
    /// </summary>
    [SerializeField] CutInElement[] CutIns;
    [SerializeField] Animator DescriptionAnime;
    [SerializeField] Text CombinationName;
    [SerializeField] RectTransform Header;
    [SerializeField] Text Description;

    /// <summary>
    /// Collected once in Initialize, so only layout groups that are already children at that point
    /// get rebuilt during CutIn.
    /// </summary>
    RectTransform[] LayoutGroups;

    [SerializeField] ContentSizeFitter Parent;

    /// <summary>
    /// After the wait, the description's parent is scaled by the ratio of this rect's width to the
    /// header's width, and the cut-ins' parent gets the inverse. For example, widths of 1080 and
    /// 720 give a ratio of 1.5, so the description parent is scaled to 1.5 and the cut-in parent to
    /// about 0.667. The wait lets rect sizes settle before they are read.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () =>
        {
            var ratio = ((RectTransform)transform).rect.width / Header.rect.width;
            DescriptionAnime.transform.parent.localScale = new Vector3(ratio, ratio, 1f);
            CutIns[0].transform.parent.localScale = new Vector3(1f / ratio, 1f / ratio, 1f);
        }));

        LayoutGroups = GetComponentsInChildren<LayoutGroup>().Select(e => (RectTransform)e.transform).ToArray();
    }

    /// <summary>
    /// Combinations that fired and still wait to be shown by CutIn. SetCombination appends to this
    /// list, and StopCutIn empties it.
    /// </summary>
    readonly List<CombinationData> Datas = new List<CombinationData>();
    public void StopCutIn()
    {
        // Cancelling by key stops a CutIn that is still running before its state is reset below.
        TaskController.Instance.CancelTask((int)ConstValue.TaskKey.CombinationCutIn);
        Datas.Clear();
        DescriptionAnime.SetBool("State", false);
        // Setting the bool alone would animate out. Playing "Wait" jumps the animator straight to
        // that state.
        DescriptionAnime.Play("Wait");
        foreach (var e in CutIns)
        {
            e.StopCutIn();
        }
    }

    /// <summary>
    /// Each ally's ResetNowData runs before any combination is applied. Stat bonuses are computed
    /// from the base Data values, so several combinations that touch the same stat add up on the
    /// base instead of compounding.
    /// </summary>
    public void SetCombination()
    {
        foreach (var ally in BattleController.Instance.Allys)
        {
            ally.ResetNowData();
        }
        foreach (var combination in AppData.Instance.CombinationDatas.Values)
        {
            if (combination.IsInvocation(SaveData.Instance.Turn, BattleController.Instance.IsBoss, BattleController.Instance.Allys))
            {
                Datas.Add(combination);
                var first = true;
                var text = new StringBuilder();
                foreach (var ally in BattleController.Instance.Allys)
                {
                    // Both this loop and the one below skip allies whose Data is null, so empty
                    // slots never count as members.
                    if (ally.Data != null && combination.TargetMembers.Contains(ally._AllyData.AllyId))
                    {
                        // Member names are joined with "と" before every name except the first,
                        // giving a sentence such as "A と B の <name> が発動！".
                        text.Append($"{(0 < text.Length ? "と" : "")}{ally.Data.Name}");
                    }
                }
                text.Append($"の{combination.Name}が発動！");
                if (first)
                {
                    LogController.Instance.Add(text.ToString());
                }

                foreach (var ally in BattleController.Instance.Allys)
                {
                    if (ally.Data != null && combination.TargetMembers.Contains(ally._AllyData.AllyId))
                    {
                        // The combination id is recorded on the ally's current data for every
                        // member, whatever stats the combination changes.
                        ally._NowAllyData.Combinations.Add(combination.CombinationId);

                        if (0 < combination.Conceive)
                        {
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusUp($"▲{ally.Data.Name}の閃きやすさが{combination.Conceive}%上がった！"));
                            }
                        }

                        if (0 < combination.STR)
                        {
                            // The bonus is a floored percentage of the base stat, with a minimum
                            // of 1. Base 37 at +10% gives floor(3.7) = 3. Base 5 at +10% gives
                            // floor(0.5) = 0, which is raised to 1.
                            ally._NowAllyData.STR += Mathf.Max(1, Mathf.FloorToInt(ally.Data.STR * combination.STR / 100f));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusUp($"▲{ally.Data.Name}のちからが{combination.STR}%上がった！"));
                            }
                        }
                        else if (combination.STR < 0)
                        {
                            // Negative percentages floor toward negative infinity and take at
                            // least 1 away, and the result never drops below 1. Base 37 at -10%
                            // gives floor(-3.7) = -4, so a current value of 37 becomes 33. A
                            // current value of 3 would become max(1, -1) = 1.
                            ally._NowAllyData.STR = Mathf.Max(1, ally._NowAllyData.STR + Mathf.Min(-1, Mathf.FloorToInt(ally.Data.STR * combination.STR / 100f)));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusDown($"▼{ally.Data.Name}のちからが{-combination.STR}%下がった..."));
                            }
                        }
                        if (0 < combination.DEX)
                        {
                            ally._NowAllyData.DEX += Mathf.Max(1, Mathf.FloorToInt(ally.Data.DEX * combination.DEX / 100f));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusUp($"▲{ally.Data.Name}の器用さが{combination.DEX}%上がった！"));
                            }
                        }
                        else if (combination.DEX < 0)
                        {
                            ally._NowAllyData.DEX = Mathf.Max(1, ally._NowAllyData.DEX + Mathf.Min(-1, Mathf.FloorToInt(ally.Data.DEX * combination.DEX / 100f)));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusDown($"▼{ally.Data.Name}の器用さが{-combination.DEX}%下がった..."));
                            }
                        }
                        if (0 < combination.AGI)
                        {
                            ally._NowAllyData.AGI += Mathf.Max(1, Mathf.FloorToInt(ally.Data.AGI * combination.AGI / 100f));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusUp($"▲{ally.Data.Name}の素早さが{combination.AGI}%上がった！"));
                            }
                        }
                        else if (combination.AGI < 0)
                        {
                            ally._NowAllyData.AGI = Mathf.Max(1, ally._NowAllyData.AGI + Mathf.Min(-1, Mathf.FloorToInt(ally.Data.AGI * combination.AGI / 100f)));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusDown($"▼{ally.Data.Name}の素早さが{-combination.AGI}%下がった..."));
                            }
                        }
                        if (0 < combination.VIT)
                        {
                            ally._NowAllyData.VIT += Mathf.Max(1, Mathf.FloorToInt(ally.Data.VIT * combination.VIT / 100f));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusUp($"▲{ally.Data.Name}の体力が{combination.VIT}%上がった！"));
                            }
                        }
                        else if (combination.VIT < 0)
                        {
                            ally._NowAllyData.VIT = Mathf.Max(1, ally._NowAllyData.VIT + Mathf.Min(-1, Mathf.FloorToInt(ally.Data.VIT * combination.VIT / 100f)));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusDown($"▼{ally.Data.Name}の体力が{-combination.VIT}%下がった..."));
                            }
                        }
                        if (0 < combination.WIL)
                        {
                            ally._NowAllyData.WIL += Mathf.Max(1, Mathf.FloorToInt(ally.Data.WIL * combination.WIL / 100f));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusUp($"▲{ally.Data.Name}の精神力が{combination.WIL}%上がった！"));
                            }
                        }
                        else if (combination.WIL < 0)
                        {
                            ally._NowAllyData.WIL = Mathf.Max(1, ally._NowAllyData.WIL + Mathf.Min(-1, Mathf.FloorToInt(ally.Data.WIL * combination.WIL / 100f)));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusDown($"▼{ally.Data.Name}の精神力が{-combination.WIL}%下がった..."));
                            }
                        }
                        if (0 < combination.LUC)
                        {
                            ally._NowAllyData.LUC += Mathf.Max(1, Mathf.FloorToInt(ally.Data.LUC * combination.LUC / 100f));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusUp($"▲{ally.Data.Name}のうんが{combination.LUC}%上がった！"));
                            }
                        }
                        else if (combination.LUC < 0)
                        {
                            ally._NowAllyData.LUC = Mathf.Max(1, ally._NowAllyData.LUC + Mathf.Min(-1, Mathf.FloorToInt(ally.Data.LUC * combination.LUC / 100f)));
                            if (first)
                            {
                                LogController.Instance.Add(ConstValue.StatusDown($"▼{ally.Data.Name}のうんが{-combination.LUC}%下がった..."));
                            }
                        }
                    }
                }
            }
        }

        // The status effect and the cut-in only run when at least one combination fired. When none
        // fired, the allies keep the data left by ResetNowData.
        if (Datas.Count > 0)
        {
            foreach (var ally in BattleController.Instance.Allys)
            {
                ally.StatusUpEffect();
            }

            // The same token source is handed to the task controller and to every delay inside
            // CutIn, so cancelling the CombinationCutIn key reaches the waits.
            var cancel = new System.Threading.CancellationTokenSource();
            TaskController.Instance.TaskRun((int)ConstValue.TaskKey.CombinationCutIn, cancel, async () =>
            {
                await CutIn(cancel);
            });
        }
    }

    /// <summary>
    /// Combinations are shown one after another in the order they were added to Datas. Each one
    /// fills the text and cut-in slots, opens the description, rebuilds the layout, slides the
    /// member cut-ins in and out in a stagger, and then closes the description.
    /// </summary>
    public async UniTask CutIn(System.Threading.CancellationTokenSource cancel)
    {
        foreach (var combination in Datas)
        {
            CombinationName.text = combination.Name;
            Description.text = string.Join("\n", CombinationDescription(combination));
            // index ends up equal to the number of members found, and the in and out loops below
            // only touch that many slots.
            var index = 0;
            foreach (var ally in BattleController.Instance.Allys)
            {
                if (ally.Data != null && combination.TargetMembers.Contains(ally._AllyData.AllyId))
                {
                    CutIns[index].SetData(ally._AllyData.Stand, ally.Data.Name);
                    index++;
                }
            }
            DescriptionAnime.SetBool("State", true);
            // The waits and rebuilds run in order. Two frames let the new text reach the layout,
            // then the rebuild is marked. Turning the ContentSizeFitter off for one frame and back
            // on makes it fit the rebuilt content again.
            await UniTask.DelayFrame(2);
            foreach (var layout in LayoutGroups)
            {
                LayoutRebuilder.MarkLayoutForRebuild(layout);
            }
            await UniTask.DelayFrame(1);
            Parent.enabled = false;
            await UniTask.DelayFrame(1);
            Parent.enabled = true;
            // With two members, the timed part of one combination adds up to 400 + 2×200 + 500 +
            // 2×200 + 1000 = 2700 ms, plus the frame waits above.
            await UniTaskUtil.Delay(cancel, 400);
            for (int i = 0; i < index; i++)
            {
                CutIns[i].State = true;
                await UniTaskUtil.Delay(cancel, 200);
            }
            await UniTaskUtil.Delay(cancel, 500);
            for (int i = 0; i < index; i++)
            {
                CutIns[i].State = false;
                await UniTaskUtil.Delay(cancel, 200);
            }
            DescriptionAnime.SetBool("State", false);
            await UniTaskUtil.Delay(cancel, 1000);
        }
    }

    /// <summary>
    /// Gives one line per changed value, in the fixed order shown. Conceive only appears when it is
    /// positive, while the six stats appear for any non-zero value, negative ones included.
    /// </summary>
    IEnumerable<string> CombinationDescription(CombinationData combination)
    {
        if (0 < combination.Conceive) yield return BattleController.Instance.ParamText("閃きやすさ", combination.Conceive);

        if (combination.STR != 0) yield return BattleController.Instance.ParamText("ちから", combination.STR);
        if (combination.DEX != 0) yield return BattleController.Instance.ParamText("器用さ", combination.DEX);
        if (combination.AGI != 0) yield return BattleController.Instance.ParamText("素早さ", combination.AGI);
        if (combination.VIT != 0) yield return BattleController.Instance.ParamText("体力", combination.VIT);
        if (combination.WIL != 0) yield return BattleController.Instance.ParamText("精神力", combination.WIL);
        if (combination.LUC != 0) yield return BattleController.Instance.ParamText("うん", combination.LUC);
    }
}
