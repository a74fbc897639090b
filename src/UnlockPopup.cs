/*
 * Single popup instance that offers a store purchase when the player lacks money or a key to
 * unlock content. Each Show overload fills the texts and stores the lot, price and callback on the
 * instance. onClick_yes buys the lot through In_app_purchasing, and a matching success spends the
 * stored price and a key, then runs the callback. While no instance exists, nothing is shown and
 * the callback never runs.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UnlockPopup : PopUp
{
    [SerializeField]
    private Text titleField;
    [SerializeField]
    private Text bodyField;
    private GooglePlayProduct requiredLot;
    private Price price;
    private Action onReadyToUnlock;
    private static UnlockPopup instance;

    private void Awake()
    {
        // The most recently awakened popup becomes the instance that Show uses.
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    private void OnDisable()
    {
        // Dropping the handlers on disable means purchase results no longer reach a hidden popup.
        In_app_purchasing.OnPurchased -= new In_app_purchasing.OnSuccessPurchase(this.onPurchaseSuccess);
        In_app_purchasing.PurchaseFailed -= new In_app_purchasing.OnFailedPurchase(this.onPurchaseFailed);
    }

    public static void Show(UnlockManager.LockedContentType contentType, GooglePlayProduct requiredLot, Price price, int requiredMoneyValue, Action onReadyToUnlock)
    {
        if (!(UnlockPopup.instance != null))
            return;
        // price must not be null, since its MoneyType is read; for money types other than Gold and
        // InGame the body keeps its previous text.
        switch (price.MoneyType)
        {
            case MoneyType.Gold:
                UnlockPopup.instance.bodyField.text = string.Format(Localizator.Get("unlock_popup_gold"), requiredMoneyValue);
                break;
            case MoneyType.InGame:
                UnlockPopup.instance.bodyField.text = string.Format(Localizator.Get("unlock_popup_cash"), requiredMoneyValue);
                break;
        }
        UnlockPopup.instance.titleField.text = Localizator.Get("unlock_popup_title_" + contentType.ToString());
        UnlockPopup.instance.price = price;
        UnlockPopup.instance.requiredLot = requiredLot;
        UnlockPopup.instance.onReadyToUnlock = onReadyToUnlock;
        UnlockPopup.instance.show();
    }

    public static void Show(UnlockManager.LockedContentType contentType, GooglePlayProduct requiredLot, Price price, Action onReadyToUnlock)
    {
        if (!(UnlockPopup.instance != null))
            return;
        UnlockPopup.instance.price = price;
        UnlockPopup.instance.requiredLot = requiredLot;
        UnlockPopup.instance.onReadyToUnlock = onReadyToUnlock;
        UnlockPopup.instance.bodyField.text = string.Format(Localizator.Get("unlock_popup_only_key"));
        UnlockPopup.instance.titleField.text = Localizator.Get("unlock_popup_title_" + contentType.ToString());
        UnlockPopup.instance.show();
    }

    public static void Show(UnlockManager.LockedContentType contentType, GooglePlayProduct requiredLot, Action onReadyToUnlock)
    {
        if (!(UnlockPopup.instance != null))
            return;
        UnlockPopup.instance.bodyField.text = string.Format(Localizator.Get("unlock_popup_only_key"));
        UnlockPopup.instance.titleField.text = Localizator.Get("unlock_popup_title_" + contentType.ToString());
        UnlockPopup.instance.requiredLot = requiredLot;
        UnlockPopup.instance.onReadyToUnlock = onReadyToUnlock;
        UnlockPopup.instance.show();
    }

    public void onClick_yes()
    {
        LoadingOverlay.Show();
        // Removing before adding keeps one subscription each, even after repeated clicks.
        In_app_purchasing.OnPurchased -= new In_app_purchasing.OnSuccessPurchase(this.onPurchaseSuccess);
        In_app_purchasing.PurchaseFailed -= new In_app_purchasing.OnFailedPurchase(this.onPurchaseFailed);
        In_app_purchasing.OnPurchased += new In_app_purchasing.OnSuccessPurchase(this.onPurchaseSuccess);
        In_app_purchasing.PurchaseFailed += new In_app_purchasing.OnFailedPurchase(this.onPurchaseFailed);
        In_app_purchasing.Instance.BuyProduct(this.requiredLot.GetStoreProductID());
    }

    private void onPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // Only a failure for the pending lot hides the loading overlay, and the popup stays open.
        if (this.requiredLot == null || this.onReadyToUnlock == null || !(this.requiredLot.GetStoreProductID() == product.definition.id))
            return;
        LoadingOverlay.Hide();
    }

    private void onPurchaseSuccess(string productId)
    {
        // With nothing pending it returns before hiding the overlay or the popup.
        if (this.requiredLot == null || this.onReadyToUnlock == null)
            return;
        // A success for another product id still hides the overlay and the popup but unlocks
        // nothing.
        if (this.requiredLot.GetStoreProductID() == productId)
        {
            if (this.price != null)
                ProfileData.Instance.PlayerData.SpendMoney(this.price, MoneySource.Unknown);
            // Products whose id contains "key" also consume one key, like the key UnlockManager
            // spends on a direct unlock.
            if (productId.Contains("key"))
                ProfileData.Instance.PlayerData.SpendMoney(1, MoneyType.Key, MoneySource.Unknown);
            this.onReadyToUnlock();
        }
        LoadingOverlay.Hide();
        this.hide();
    }

    public void onClick_no()
    {
        this.hide();
        // Clearing the pending state makes later purchase callbacks ignore this request.
        this.requiredLot = (GooglePlayProduct) null;
        this.onReadyToUnlock = (Action) null;
        this.price = (Price) null;
    }
}
