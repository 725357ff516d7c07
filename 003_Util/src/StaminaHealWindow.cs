/*
 * Offers two ways to restore stamina: watching a movie or buying product 1. Update enables each
 * button each frame. OnEnable hooks the purchase events and OnPress, and OnDisable unhooks the
 * purchase events. Each success path shows a message, clears SelectableController.IsPress and
 * destroys the window, which also triggers OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using Talvera.Ad.CYVINIX.Movie;
using Util;
using Util.Purchasing;

public class StaminaHealWindow : ChoiceWindow
{
    [SerializeField] private Button[] Buttons;

    private void Update()
    {
        // The movie button stays off while stamina is already at maximum, since there would be
        // nothing to heal.
        Buttons[0].interactable = CYVINIXMovieManager.Instance.IsLoaded && SaveData.Instance.Stamina < StaminaController.MaxStamina;
        Buttons[1].interactable = Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void Show()
    {
        CYVINIXMovieManager.Instance.Show(()=>
        {
            var message = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
            // Heals the gap to maximum, so with a maximum of 50 and stamina of 20 it heals 30. The
            // message shows the amount HealStamina returns.
            message.Message = $"鮮度が{StaminaController.Instance.HealStamina((byte)(StaminaController.MaxStamina - SaveData.Instance.Stamina))}回復しました";

            // Clears the press flag so that other UI can take input after the window closes.
            Util.UI.SelectableController.IsPress = false;
            Destroy(gameObject);
        });
    }

    public void Purchase()
    {
        UnityIAPManager.Instance.Purchase(1);
    }

    private void OnEnable()
    {
        var pack = UnityIAPManager.Instance.PurchaseProducts[1];
        pack._OnCompletePurchase += OnPurchaseComplete;
        UnityIAPManager.Instance._OnPurchaseFailed += OnPurchaseFailed;

        OnPress += (index) =>
        {
            switch(index)
            {
                case 0: Show();break;
                case 1: Purchase();break;
            }
        };
    }

    private void OnDisable()
    {
        // Removes the same handlers added in OnEnable so that a destroyed window no longer gets
        // purchase callbacks.
        var pack = UnityIAPManager.Instance.PurchaseProducts[1];
        pack._OnCompletePurchase -= OnPurchaseComplete;
        UnityIAPManager.Instance._OnPurchaseFailed -= OnPurchaseFailed;
    }

    private void OnPurchaseComplete()
    {
        // Null party slots are skipped, and members already at MaxSP are left unchanged.
        foreach(var member in SaveData.Instance.PartyMember)
        {
            if(member != null)
            {
                if(member.SP < member.MaxSP)
                {
                    member.SP++;
                }
            }
        }

        var message = WindowManager.Instance.CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
        message.Message = $"鮮度が{StaminaController.Instance.HealStamina(200)}回復しました\nパーティー全員のSPが1回復しました";

        Util.UI.SelectableController.IsPress = false;
        Destroy(gameObject);
    }
    private void OnPurchaseFailed()
    {
        // A failed purchase keeps the window open and only frees input.
        Util.UI.SelectableController.IsPress = false;
    }
}
