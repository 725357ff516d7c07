/*
 * Runs the gacha screen: on start it loads ally rows from a CSV into a table grouped by AllyId,
 * builds one list entry per group for the normal and premium lists, and shows the ticket and
 * roster counts. NormalGatha spends tickets after a confirmation window and calls GetAlly
 * directly. PremiumGatha starts an in-app purchase instead, and GetAlly runs later from
 * OnPurchaseComplete using the count saved in PremiumCount. GetAlly draws allies, saves them and
 * points DisplayAllyIndex at the first new one, and GetOK then steps that index through the new
 * allies one at a time. SelectableController.IsPress is set while a draw is in progress and is
 * cleared when it ends or a purchase fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Util.Arrays;
using Util.Coroutines;
using Util.Purchasing;
using Util.Scenes;
using Util.Singleton;
using Util.Tasks;
using Util.UI;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ガチャ画面コントローラー
/// </summary>
public class GathaController : MonoBehaviour
{
    [SerializeField] private GathaElementController NormalGathaList = null;
    [SerializeField] private GathaElementController PremiumGathaList = null;
    [SerializeField] private Text Ticket = null;
    [SerializeField] private Text HaveAllyCount = null;
    [SerializeField] private Text NormalGathaButtonText = null;
    [SerializeField] private Text NormalGathaCount = null;

    [SerializeField] private GameObject ExpansionFrame = null;

    /// <summary>
    /// The outer key is AllyId and the inner key is the row Id, so every row sharing an AllyId
    /// lands in one inner table. A repeated Id within the same AllyId makes Dictionary.Add throw.
    /// </summary>
    private readonly Dictionary<short, Dictionary<short, AllyData>> Allys = new Dictionary<short, Dictionary<short, AllyData>>();

    /// <summary>
    /// Index into SaveData.Instance.HaveAllys of the ally being shown; GetAlly sets it to the
    /// roster count before drawing.
    /// </summary>
    private int DisplayAllyIndex = 0;
    /// <summary>
    /// Count for the pending premium draw, kept here because the purchase result arrives later
    /// through OnPurchaseComplete.
    /// </summary>
    private int PremiumCount = 0;

    private void Start()
    {
        CancellationTokenSource cancel = new CancellationTokenSource();
        TaskController.Instance.TaskRun(0, cancel, async () =>
        {
            // AllyDataを生成
            foreach (var row in Util.CSVUtil.SplitRow(await Util.CSVUtil.LoadCSVAsync("CSV/AllyBaseData", cancel)))
            {
                AllyData data = new AllyData(Util.CSVUtil.SplitColumn(row));
                if (!Allys.ContainsKey(data.AllyId))
                {
                    Allys.Add(data.AllyId, new Dictionary<short, AllyData>());
                }

                Allys[data.AllyId].Add(data.Id, data);
            }

            // GathaElementDataを生成
            List<GathaElementData> normals = new List<GathaElementData>();
            List<GathaElementData> premiums = new List<GathaElementData>();
            foreach (var pair in Allys)
            {
                List<byte> normalTypes = new List<byte>();
                List<byte> premiumTypes = new List<byte>();

                // Holds the first entry enumerated in the group; its Name and ReleaseStage stand
                // for the whole group in the list text.
                AllyData data = null;

                foreach (var ally in pair.Value.Values)
                {
                    switch (ally._GathaType)
                    {
                        case AllyData.GathaType.Normal:
                            normalTypes.Add(ally.TypeId);
                            break;
                        case AllyData.GathaType.Premium:
                            premiumTypes.Add(ally.TypeId);
                            break;
                        case AllyData.GathaType.Both:
                            normalTypes.Add(ally.TypeId);
                            premiumTypes.Add(ally.TypeId);
                            break;
                    }

                    if (data == null)
                    {
                        data = ally;
                    }
                }

                // A group gets a normal-list entry only if at least one row is Normal or Both. The
                // premium block below does the same for Premium or Both, so a Both row puts the
                // group in both lists.
                if (0 < normalTypes.Count)
                {
                    GathaElementData elementData = new GathaElementData();

                    // Locked groups, with a nonzero ReleaseStage that is not yet cleared, show
                    // placeholder text instead of the name and types.
                    if (data.ReleaseStage == 0 || SaveData.Instance.IsClearStage(data.ReleaseStage))
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append($"{data.Name} (type:");
                        for (int i = 0; i < normalTypes.Count; i++)
                        {
                            if (0 < i) { sb.Append(","); }
                            // Type ids become letters: 64 + 1 is 'A', so types 1 and 3 render as
                            // "(type:A,C)".
                            sb.Append((char)(64 + normalTypes[i]));
                        }
                        sb.Append(")");
                        elementData.Text = sb.ToString();
                    }
                    else
                    {
                        elementData.Text = "？？？ (未解放)";
                    }

                    normals.Add(elementData);
                }

                if (0 < premiumTypes.Count)
                {
                    GathaElementData elementData = new GathaElementData();

                    if (data.ReleaseStage == 0 || SaveData.Instance.IsClearStage(data.ReleaseStage))
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append($"{data.Name} (type:");
                        for (int i = 0; i < premiumTypes.Count; i++)
                        {
                            if (0 < i) { sb.Append(","); }
                            sb.Append((char)(64 + premiumTypes[i]));
                        }
                        sb.Append(")");
                        elementData.Text = sb.ToString();
                    }
                    else
                    {
                        elementData.Text = "？？？ (未解放)";
                    }

                    premiums.Add(elementData);
                }

                data = null;
            }

            NormalGathaList.InitSetDatas(normals);
            PremiumGathaList.InitSetDatas(premiums);

            DisplayTicket();

            NowLoadingWindow.Instance.FadeOut();
        });
    }

    /// <summary>
    /// 食券を使って通常ガチャを実行
    /// </summary>
    public void NormalGatha(int count)
    {
        // Caps the draw at the tickets held, while cost is at least 1. With 0 tickets, count
        // becomes 0 and cost 1, so the shortage message shows. With 3 tickets and count 10, count
        // and cost both become 3.
        count = Mathf.Min(count, SaveData.Instance.Ticket);
        int cost = Mathf.Max(1, count);

        if (SaveData.Instance.Ticket < cost)
        {
            WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>().Message = "<color=#ff0000>食券が不足しています</color>";
            return;
        }

        // Opens the expansion frame instead when the new allies would push the roster past
        // HaveAllyMax; e.g. max 50, holding 45, drawing 10 gives 55 > 50.
        if (SaveData.Instance.HaveAllyMax < SaveData.Instance.HaveAllys.Count + count)
        {
            ExpansionFrame.SetActive(true);
            return;
        }

        QuestionWindow window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
        window.Message = $"食券×{cost}枚消費して\n{count}人のキャラを獲得します\n{SaveData.Instance.Ticket}枚 → {SaveData.Instance.Ticket - cost}枚\nよろしいですか？";
        window.YesButton.AfterPressOff = false;
        window.OnPress = isOk =>
        {
            if (isOk)
            {
                // Tickets are deducted only after the player confirms.
                SaveData.Instance.Ticket -= cost;
                GetAlly(AllyData.GathaType.Normal, count);
            }
        };
    }

    /// <summary>
    /// 課金ガチャを実行
    /// </summary>
    public void PremiumGatha(int count)
    {
        if (SaveData.Instance.HaveAllyMax < SaveData.Instance.HaveAllys.Count + count)
        {
            ExpansionFrame.SetActive(true);
            return;
        }

        QuestionWindow window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
        // The price text and the product index both switch at 5: fewer than 5 uses product 0,
        // otherwise product 4, matching the two products subscribed in OnEnable.
        window.Message = $"{(count<5?120:600)}円の課金で\n{count}人のキャラを獲得します\n課金ガチャをしますか？";
        window.YesButton.AfterPressOff = false;
        window.OnPress = isOk =>
        {
            if (isOk)
            {
                // Input stays blocked until OnPurchaseComplete starts the draw or
                // OnPurchaseFailedDelegate clears the flag.
                SelectableController.IsPress = true;
                PremiumCount = count;
                SingletonMonoBehaviour<UnityIAPManager>.Instance.Purchase(count < 5 ? 0 : 4);
            }
        };
    }
    private void GetAlly(AllyData.GathaType target, int count)
    {
        CancellationTokenSource cancel = new CancellationTokenSource();
        TaskController.Instance.TaskRun((int)ConstValue.TaskKey.Gatha, cancel, async () =>
        {
            SelectableController.IsPress = true;

            //時間計測スタート
            System.DateTime start = System.DateTime.Now;

            SceneController.Instance.AddScene(Scene._NowLoading);


            //リストを生成
            List<List<AllyData>> candidates = new List<List<AllyData>>();
            // Captured before any ally is added, so it indexes the first ally this draw appends.
            DisplayAllyIndex = SaveData.Instance.HaveAllys.Count;

            foreach (var pair in Allys)
            {
                List<AllyData> datas = new List<AllyData>();
                foreach (var ally in pair.Value.Values)
                {
                    // Rows whose release stage is not cleared are never drawn. A Both row
                    // qualifies for either target; the other rows qualify only for their own type.
                    if (ally.ReleaseStage != 0 && !SaveData.Instance.IsClearStage(ally.ReleaseStage)) { continue; }
                    switch (ally._GathaType)
                    {
                        case AllyData.GathaType.Normal:
                            if (target == ally._GathaType) { datas.Add(ally); }
                            break;
                        case AllyData.GathaType.Premium:
                            if (target == ally._GathaType) { datas.Add(ally); }
                            break;
                        case AllyData.GathaType.Both:
                            datas.Add(ally);
                            break;
                    }
                }
                // Groups left empty after filtering are dropped, so the premium pick never lands
                // on an empty group.
                if (0 < datas.Count)
                {
                    candidates.Add(datas);
                }
            }

            for (int i = 0; i < count; i++)
            {
                await Util.Tasks.UniTaskUtil.Delay(cancel, 1);

                AllyData data = null;

                if (target == AllyData.GathaType.Normal)
                {
                    byte targetType = 1;
                    // Rolls the type: rnd 0–32 gives type 1, 33–65 type 2, 66–98 type 3, and only
                    // 99 reaches type 4, because each pass subtracts 33 and type 4 always stops
                    // the loop. E.g. rnd 70 becomes 37, then 4, stopping at type 3.
                    int rnd = UnityEngine.Random.Range(0, 100);

                    for (; targetType <= 4; targetType++)
                    {
                        if (targetType == 4 || rnd < 33)
                        {
                            break;
                        }
                        rnd -= 33;
                    }

                    // A normal draw flattens every eligible group and picks among the rows of the
                    // rolled type, so group boundaries play no part here.
                    data = candidates.SelectMany(e => e).Where(e => e.TypeId == targetType).RandomValue();
                }
                else
                {
                    // A premium draw picks a group first and then a row inside it.
                    data = candidates.RandomValue().RandomValue();
                }

                // The stored ally is the Copy result with its own Stand sprite loaded, not the
                // entry held in Allys.
                data = data.Copy();
                data.Stand = await Util.ResourcesUtil.LoadAsync<Sprite>(data.StandPath, cancel);
                SaveData.Instance.HaveAllys.Add(data);

                // Each AllyId is recorded in OpenDictionary once, however many times it is drawn.
                if (!SaveData.Instance.OpenDictionary.Contains(data.AllyId))
                {
                    SaveData.Instance.OpenDictionary.Add(data.AllyId);
                }
            }


            SaveData.Instance.Save();


            // Pads the wait so that the loading scene added above stays up about 500 ms in total,
            // counted from start.
            await Util.Tasks.UniTaskUtil.Delay(cancel, 500 - (int)(System.DateTime.Now - start).TotalMilliseconds);

            DisplayStatus.Instance.SetData(DisplayAllyIndex);

            DisplayTicket();

            // With confirmation enabled or a single draw, each ally gets a message window, and
            // closing it calls GetOK. Otherwise the results advance on their own, one second
            // apart.
            if (SaveData.Instance.IsConfirmGathas || count <= 1)
            {
                MessageWindow window = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
                window.Message = $"{SaveData.Instance.HaveAllys[DisplayAllyIndex].Name}を入手しました";
                window.DestroyEvent = () => GetOK();

                NowLoadingWindow.Instance.FadeOut();
                SelectableController.IsPress = false;
            }
            else
            {
                NowLoadingWindow.Instance.FadeOut();
                await Util.Tasks.UniTaskUtil.Delay(cancel, 1000);
                GetOK();
            }
        });
    }

    public void GetOK()
    {
        // Continues while new allies remain past DisplayAllyIndex; after the last one, input is
        // released.
        if (DisplayAllyIndex + 1 < SaveData.Instance.HaveAllys.Count)
        {
            SceneController.Instance.FadeInOut(() =>
            {
                DisplayAllyIndex++;
                DisplayStatus.Instance.SetData(DisplayAllyIndex);
                if (SaveData.Instance.IsConfirmGathas)
                {
                    SelectableController.IsPress = false;
                    MessageWindow window = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
                    window.Message = $"{SaveData.Instance.HaveAllys[DisplayAllyIndex].Name}を入手しました";
                    window.DestroyEvent = () => GetOK();
                }
                else
                {
                    CancellationTokenSource cancel = new CancellationTokenSource();
                    TaskController.Instance.TaskRun((int)ConstValue.TaskKey.Gatha, cancel, async () =>
                    {
                        await Util.Tasks.UniTaskUtil.Delay(cancel, 1000);
                        GetOK();
                    });
                }
            }, false);
        }
        else
        {
            //ガチャ終了
            SelectableController.IsPress = false;
        }
    }

    /// <summary>
    /// ガチャを閉じる
    /// </summary>
    public void Close()
    {
        DisplayStatus.Instance.FadeBack();
    }

    public void DisplayTicket()
    {
        Ticket.text = $"×{SaveData.Instance.Ticket}";
        HaveAllyCount.text = $"キャラ　{SaveData.Instance.HaveAllys.Count} / {SaveData.Instance.HaveAllyMax}";
        // The button shows the number of free draws: tickets capped at 10, but 10 when there are
        // none. E.g. 3 tickets gives 3, 25 gives 10, and 0 gives 10. NormalGatha caps the real
        // count again.
        int count = SaveData.Instance.Ticket == 0 ? 10 : Mathf.Min(10, SaveData.Instance.Ticket);
        NormalGathaButtonText.text = $"無料{count}連ガチャ";
        NormalGathaCount.text = $"×{count}";

        // Rebuilds the layout of the ticket label's parent after a frame so that it resizes to the
        // new text.
        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () => LayoutRebuilder.MarkLayoutForRebuild((RectTransform)Ticket.transform.parent)));
    }

    private void OnEnable()
    {
        var PurchaseProducts = SingletonMonoBehaviour<UnityIAPManager>.Instance.PurchaseProducts;
        // Products 0 and 4 are the ones PremiumGatha buys. The handlers are attached only while
        // the screen is enabled and are removed in OnDisable.
        PurchaseProducts[0]._OnCompletePurchase += OnPurchaseComplete;
        PurchaseProducts[4]._OnCompletePurchase += OnPurchaseComplete;
        SingletonMonoBehaviour<UnityIAPManager>.Instance._OnPurchaseFailed += OnPurchaseFailedDelegate;
    }
    private void OnDisable()
    {
        var PurchaseProducts = SingletonMonoBehaviour<UnityIAPManager>.Instance.PurchaseProducts;
        PurchaseProducts[0]._OnCompletePurchase -= OnPurchaseComplete;
        PurchaseProducts[4]._OnCompletePurchase -= OnPurchaseComplete;
        SingletonMonoBehaviour<UnityIAPManager>.Instance._OnPurchaseFailed -= OnPurchaseFailedDelegate;
    }

    /// <summary>
    /// Unblocks the input that PremiumGatha blocked before the purchase.
    /// </summary>
    private void OnPurchaseFailedDelegate()
    {
        SelectableController.IsPress = false;
    }

    private void OnPurchaseComplete()
    {
        GetAlly(AllyData.GathaType.Premium, PremiumCount);
    }
}
