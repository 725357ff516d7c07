/*
 * Lets the player raise how many allies they can hold, either by spending tickets for 100 more
 * slots or by in-app purchase entry 2, which goes straight to the 300 cap. Answer handles the
 * choice index sent by the window. The ticket path edits SaveData and saves at once. The purchase
 * path records BeforeMaxCount and waits for the IAP callbacks, which OnEnable subscribes and
 * OnDisable removes. The static OnCompletePurchase sets the cap to 300 and saves.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Purchasing;
using Util.Singleton;
using Util.UI;

public class ExpansionAllysFrame : ChoiceWindow
{
    public const short InitHaveCount = 100;
    public const short TicketPlusCount = 100;
    public const short FirstTicket = 50;
    public const short SecondsTicket = 100;
    public const short MaxHaveCount = 300;

    [SerializeField]
    private Button[] ExpansionButtons;
    [SerializeField]
    private Text HaveTicket;
    [SerializeField]
    private UnityEngine.Events.UnityEvent OnTicketComplete;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _OnPurchaseComplete;
    [SerializeField]
    private GameObject Restore;

    private int BeforeMaxCount;

    /// <summary>
    /// The price depends on the current cap: 50 tickets while it is still the initial 100, then 100
    /// tickets.
    /// </summary>
    private short Cost => SaveData.Instance.HaveAllyMax == InitHaveCount ? FirstTicket : SecondsTicket;

    private void Start()
    {
        OnPress = Answer;
        Restore.SetActive(false);
    }

    private void OnEnable()
    {
        // At or above the 300 cap, the expand buttons and ticket count are hidden and only the
        // message is left.
        if (SaveData.Instance.HaveAllyMax >= MaxHaveCount)
        {
            Message = "キャラ所持枠がいっぱいです\nこれ以上拡張できません";
            ExpansionButtons[0].gameObject.SetActive(false);
            ExpansionButtons[1].gameObject.SetActive(false);
            HaveTicket.gameObject.SetActive(false);
        }
        else
        {
            // At a cap of 200 this shows "200 → 300", and Cost gives "×100".
            Texts[0].text = string.Format("{0} → {1}", SaveData.Instance.HaveAllyMax,
                                SaveData.Instance.HaveAllyMax + TicketPlusCount);
            Texts[3].text = string.Format("×{0}", Cost);
            Texts[1].text = string.Format("{0} → {1}\n360円", SaveData.Instance.HaveAllyMax, MaxHaveCount);
            DisplayTicket();
        }

        // The layout rebuild waits one frame so it runs after the texts set above.
        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () =>
        {
            foreach (RectTransform rectTransform in LayoutGroups)
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
        }));

        // Handlers are added on each enable and removed in OnDisable. The two must stay paired, or
        // a reopened window would get each callback more than once.
        PurchaseProduct purchaseProduct = SingletonMonoBehaviour<UnityIAPManager>.Instance.PurchaseProducts[2];
        purchaseProduct._OnCompletePurchase += OnPurchaseComplete;

        UnityIAPManager iAPManager = SingletonMonoBehaviour<UnityIAPManager>.Instance;
        iAPManager._OnPurchaseFailed += OnPurchaseFailed;
    }

    private void Answer(int answer)
    {
        switch (answer)
        {
            case 0:
                short cost = Cost;
                // With too few tickets, a message is shown and the window stays open with nothing
                // changed.
                if (SaveData.Instance.Ticket < cost)
                {
                    WindowManager.Instance.CreateWindow(WindowManager.Window.Message)
                        .GetComponent<MessageWindow>().Message = string.Format("<color=#ff0000>{0}が不足しています</color>", "食券");
                    return;
                }
                else
                {
                    // Tickets are taken and the cap raised before the window closes, and the save
                    // is written last.
                    SaveData.Instance.Ticket -= cost;
                    SaveData.Instance.HaveAllyMax += TicketPlusCount;

                    gameObject.SetActive(false);
                    WindowManager.Instance.CreateWindow(WindowManager.Window.Message)
                            .GetComponent<MessageWindow>().Message
                        = string.Format("{0}を{1}枚消費して\nキャラ所持枠を{2}拡張しました", "食券", cost, TicketPlusCount);
                    OnTicketComplete.Invoke();
                    SaveData.Instance.Save();
                }
                break;
            case 1:
                // Recorded before purchasing so the completion message can report the gain, for
                // example 300 - 200 = 100.
                BeforeMaxCount = SaveData.Instance.HaveAllyMax;
                SingletonMonoBehaviour<UnityIAPManager>.Instance.Purchase(2);
                break;
            case 2:
                gameObject.SetActive(false);
                break;
        }
    }

    public void DisplayTicket()
    {
        HaveTicket.text = string.Format("×{0}", SaveData.Instance.Ticket);
    }

    private void OnDisable()
    {
        PurchaseProduct purchaseProduct = SingletonMonoBehaviour<UnityIAPManager>.Instance.PurchaseProducts[2];
        purchaseProduct._OnCompletePurchase -= OnPurchaseComplete;

        UnityIAPManager iAPManager = SingletonMonoBehaviour<UnityIAPManager>.Instance;
        iAPManager._OnPurchaseFailed -= OnPurchaseFailed;
    }

    private void OnPurchaseFailed()
    {
        // A failed purchase only clears IsPress and leaves the window open.
        SelectableController.IsPress = false;
    }

    private void OnPurchaseComplete()
    {
        WindowManager.Instance.CreateWindow(WindowManager.Window.Message)
            .GetComponent<MessageWindow>().Message
            = string.Format("キャラ所持枠を{0}拡張しました", MaxHaveCount - BeforeMaxCount);
        gameObject.SetActive(false);
        SelectableController.IsPress = false;
        _OnPurchaseComplete.Invoke();
    }

    /// <summary>
    /// ネットワーク購入に成功した後、ゲーム内アイテムを適用する
    /// </summary>
    public static void OnCompletePurchase()
    {
        // Sets the cap to the maximum instead of adding to it, so applying the purchase again
        // gives the same result.
        SaveData.Instance.HaveAllyMax = MaxHaveCount;
        SaveData.Instance.Save();
    }

    /// <summary>
    /// 復元ボタンに登録してるメソッド
    /// </summary>
    public void ExecuteRestore()
    {
        SingletonMonoBehaviour<UnityIAPManager>.Instance.RestorePurchases();
    }
}
