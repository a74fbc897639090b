/*
 * Drives Unity IAP for the game's shop. Start polls each frame until the profile and
 * InitializationManager are ready, then registers every configured product that has a store ID.
 * After initialization, each such product gets a display price and a rounded integer price. Store
 * purchases go InitiatePurchase → ProcessPurchase → validatePurchase, which forwards receipt data
 * to AppsFlyer_Analytics. Rewards are granted in the static CompletePurchase, which records the
 * product, runs weekend-offer and first-purchase-bonus logic, raises OnPurchased and saves.
 * Products without a store ID are bought with in-game money instead. Failures are reported through
 * the static PurchaseFailed event.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;

public class In_app_purchasing : MonoBehaviour, IStoreListener
{
    public static In_app_purchasing Instance;
    /// <summary>
    /// Store controller and extensions are static and stay null until OnInitialized. Price lookups
    /// and IsEnoughForWeekendOffer dereference the controller, so they require initialization
    /// first.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;
    public delegate void OnSuccessPurchase(string productId);
    public static event OnSuccessPurchase OnPurchased;
    public delegate void OnFailedPurchase(Product product, PurchaseFailureReason failureReason);
    public static event OnFailedPurchase PurchaseFailed;

    void Awake()
    {
        // Survives scene loads so the store listener stays registered for the whole session.
        DontDestroyOnLoad(this);
        Instance = this;
    }

    IEnumerator Start()
    {
        while (ProfileData.Instance == null ||
            ProfileData.Instance.PlayerData == null ||
            ProfileData.Instance.PlayerData.CarsFixed == null || InitializationManager.currentState != InitializationManager.InitializationState.READY)
        {
            yield return null;
        }
        InitializePurchasing();
    }

    public void InitializePurchasing()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Products with an empty store ID are left out of the store configuration. They are sold
        // for in-game currency through BuyProduct(int).
        foreach (var item in GameData.Instance.GameDataBase.GoogleProducts)
        {
            if (!string.IsNullOrEmpty(item.GetStoreProductID()))
                builder.AddProduct(item.GetStoreProductID(), item.Type);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("In_app_purchasing.OnInitialized:");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        foreach (var item in GameData.Instance.GameDataBase.GoogleProducts)
        {
            if (!string.IsNullOrEmpty(item.GetStoreProductID()))
            {
                // Overwrites the configured price fields with store prices for the player's
                // region.
                item.Price = getProductPrice(item.GetStoreProductID());
                item.IntPrice = getProductIntPrice(item.GetStoreProductID());
            }
        }
    }

    public static bool isProductAlreadyPurchased(string id) => ProfileData.Instance != null
            && ProfileData.Instance.PlayerData != null
            && ProfileData.Instance.PlayerData.IsProductAlreadyApplyed(id);

    /// <summary>
    /// Returns true only when a weekend offer is active, both products exist in the store, and the
    /// offer costs no more than the purchased product. Example: buying a product priced 5.99 while
    /// the offer costs 4.99 gives 4.99 &lt;= 5.99, which is true. Comparing localized prices
    /// assumes both are in the same currency.
    /// </summary>
    public static bool IsEnoughForWeekendOffer(string productId)
    {
        var product = m_StoreController.products.WithID(productId);

        if (product == null)
        {
            UnityEngine.Debug.LogWarning(string.Format("Not found product with local Code={0}", productId));
            return false;
        }

        decimal price = product.metadata.localizedPrice;

        if (OffersButtonsController.WeekendOfferData != null)
        {
            var productWeekendOffer = m_StoreController.products.WithID(OffersButtonsController.WeekendOfferData.offerId);
            if (productWeekendOffer == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("Not found product with local Code={0}", productId));
                return false;
            }

            decimal priceWeekendOffer = productWeekendOffer.metadata.localizedPrice;

            return priceWeekendOffer <= price;
        }
        else
            return false;
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Takes a product by numeric ID. A store ID starts a real-money purchase. Otherwise rewards
    /// are given only if SpendMoney succeeds. This in-game path does not call ApplyProduct or raise
    /// OnPurchased.
    /// </summary>
    public void BuyProduct(int productId)
    {
        GooglePlayProduct gp = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);

        if (gp != null)
        {
            if (!string.IsNullOrEmpty(gp.GetStoreProductID()))
            {
                BuyProduct(gp.GetStoreProductID());
            }
            else if (gp.IngamePrice != null && ProfileData.Instance.PlayerData.SpendMoney(gp.IngamePrice.PriceCount, gp.IngamePrice.MoneyType, MoneySource.Unknown))
            {
                if (gp.Rewards != null)
                {
                    foreach (Reward item in gp.Rewards)
                    {
                        item.TakeReward(MoneySource.Unknown);
                    }
                }
            }
        }
    }

    public void BuyProduct(string productId)
    {
        // Before the store has initialized, the call does nothing and no failure event is raised.
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                // The product passed here may be null when the ID was not found, and OnFailedP
                // handles that case.
                OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
            }
        }
    }

    private string getProductPrice(string productId)
    {
        var product = m_StoreController.products.WithID(productId);

        if (product == null)
        {
            UnityEngine.Debug.LogWarning(string.Format("Not found product with local Code={0}", productId));
            return string.Empty;
        }

        string productPriceString = string.Empty;

        // For roubles, the price is rounded up to a whole number and followed by " Р". For
        // example, 149.5 becomes "150 Р". Other currencies use the store's own formatted string.
        if (product.metadata.isoCurrencyCode == "RUB")
        {
            productPriceString = Mathf.CeilToInt((float)product.metadata.localizedPrice) + " Р";
        }
        else
        {
            productPriceString = product.metadata.localizedPriceString;
        }
        return productPriceString;
    }
    private int getProductIntPrice(string productId)
    {
        var product = m_StoreController.products.WithID(productId);

        if (product == null)
        {
            UnityEngine.Debug.LogWarning(string.Format("Not found product with local Code={0}", productId));
            return 0;
        }

        // Rounds up, so 4.99 becomes 5. A missing product yields 0.
        return Mathf.CeilToInt((float)product.metadata.localizedPrice);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        string productId = args.purchasedProduct.definition.id;

        // An offer product the profile has already applied is completed with the store without
        // granting anything again, which covers repeated delivery of the same purchase.
        if (productId.Contains("offer") && ProfileData.Instance.PlayerData.IsProductAlreadyApplyed(productId))
        {
            return PurchaseProcessingResult.Complete;
        }

        Debug.Log("In_app_purchase: process purchase " + productId);
        GooglePlayProduct gp = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);
        if (gp != null)
        {
            // For the dynamic_color product, the currently selected car's ID is captured now, so
            // the later unlock goes to the car that was selected at purchase time.
            int additionalData = 0;
            if (productId == "dynamic_color")
                additionalData = ProfileData.CurrentCar.carId;

            // No rewards are granted here. This only forwards receipt data to
            // AppsFlyer_Analytics.ValidatePurchase, and the grant happens in CompletePurchase.
            validatePurchase(args, productId, additionalData);
            return PurchaseProcessingResult.Complete;
        }
        // Every path returns Complete, so the store never keeps a purchase pending for a later
        // ProcessPurchase call.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Applies a purchased product by ID and does nothing if the ID is not in the game database.
    /// The order matters: IsDoubleBonus is checked for each reward before
    /// FirstPurchaseBonus.Trigger runs at the end, so a double bonus applies to the purchase that
    /// triggers it.
    /// </summary>
    public static void CompletePurchase(string productId, int additionalData)
    {
        GooglePlayProduct gp = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);
        if (gp != null)
        {
            ProfileData.Instance.PlayerData.ApplyProduct(productId);

            if (gp.Rewards != null)
            {
                foreach (Reward item in gp.Rewards)
                {
                    item.TakeReward(MoneySource.Unknown);
                    // When the double bonus is active, each reward is taken a second time.
                    if (FirstPurchaseBonus.IsDoubleBonus(gp.GetStoreProductID()))
                    {
                        item.TakeReward(MoneySource.Unknown);
                    }
                }
            }
            PlayerPrefs.SetInt("bank_lot_taken_" + gp.GetStoreProductID(), 1);

            Debug.Log("In_app_purchase: " + productId + " Bought!");



            // After this purchase, the weekend offer is triggered if its price does not exceed
            // this product's price.
            if (ProfileData.Instance != null
            && ProfileData.Instance.PlayerData != null
            && IsEnoughForWeekendOffer(productId))
            {
                ProfileData.Instance.PlayerData.TriggerWeekendOffer();
            }

            if (productId == "dynamic_color")
            {
                if (ProfileData.Instance != null && ProfileData.Instance.PlayerData != null)
                {
                    Automobile carBought = ProfileData.CurrentAuto;
                    // Finds the first colour whose SkinId is "chameleon" on the current car. It
                    // then marks the same colour index as purchased on the car identified by
                    // additionalData.
                    for (int i = 0; i < carBought.Colors.Length; i++)
                    {
                        Colors item = carBought.Colors[i];
                        if (item.SkinId == "chameleon")
                        {
                            ProfileData.Instance.PlayerData.GetCarById(additionalData).IsColorPurchased[i] = true;

                            if (CustomizationUI.Instance != null)
                                CustomizationUI.Instance.UpdateInfo(CustomizeType.COLORS);
                            break;
                        }
                    }
                }
            }

            if (OnPurchased != null)
            {
                OnPurchased.Invoke(productId);
            }

            // The profile is serialized after all grants and flags are set, so the saved state
            // includes this purchase.
            JsonManager.Serialize(true);

            OffersButtonsController.UpdateQueue();

            FirstPurchaseBonus.Trigger();
        }
    }

    static void validatePurchase(PurchaseEventArgs args, string productId, int additionalData)
    {
        Debug.Log("In_app_purchase: start validation");
        // The Unity IAP receipt is a JSON object with "Store" and "Payload" fields. On Android the
        // payload is itself JSON carrying the purchase data and its signature. A missing key
        // throws KeyNotFoundException.
        var wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(args.purchasedProduct.receipt);
        if (wrapper == null)
        {
            Debug.Log("In_app_purchase: wrapper is null");
            return;
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            string store = (string)wrapper["Store"];
            string payload = (string)wrapper["Payload"];
            var gpDetails = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
            if (gpDetails != null)
            {
                string receipt = (string)gpDetails["json"];
                string sign = (string)gpDetails["signature"];
                Debug.Log("In_app_purchase: validate receipt");

                AppsFlyer_Analytics.ValidatePurchase(productId, additionalData, receipt, sign, args.purchasedProduct.metadata.localizedPriceString,
                    args.purchasedProduct.metadata.isoCurrencyCode,
                    args.purchasedProduct.transactionID);
            }
            else
            {
                Debug.Log("In_app_purchase: gpDetails is null");
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On iOS, no receipt or signature is extracted, and null is passed for both. On any
            // other platform, nothing is sent.
            AppsFlyer_Analytics.ValidatePurchase(productId, additionalData, null, null, args.purchasedProduct.metadata.localizedPriceString,
                    args.purchasedProduct.metadata.isoCurrencyCode,
                    args.purchasedProduct.transactionID);
        }
    }

    /// <summary>
    /// Raises PurchaseFailed first, then logs the product's store-specific ID, or "null" when no
    /// product was found.
    /// </summary>
    protected virtual void OnFailedP(Product product, PurchaseFailureReason failureReason)
    {
        if (PurchaseFailed != null)
        {
            PurchaseFailed(product, failureReason);
        }
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product != null ? product.definition.storeSpecificId : "null", failureReason));
    }

    /// <summary>
    /// Called both by Unity IAP as the store listener and directly by BuyProduct(string) when a
    /// product is missing or unavailable.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        OnFailedP(product, failureReason);
    }
}
