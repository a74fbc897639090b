/*
 * Fills a special-offer popup from the store product linked to the offer's price, and runs its
 * in-app purchase. Initialize must run before onClick_purchase, which reads the stored offer. For
 * in-app prices, listeners are attached just before buying and detached on the first success or
 * failure event. A matching success marks the offer taken, refreshes the offer button, goes back
 * and destroys the popup, and while the popup is enabled its close button acts as the back button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System;

public class SpecialOfferBankPopup : MonoBehaviour
{
    [Header("Discount announcement")]
    public Text discount;
    [SerializeField]
    private Text oldPrice;
    [SerializeField]
    private Text newPrice;
    [SerializeField]
    private Image priceLine;
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text[] details;
    [SerializeField]
    private Text carRating;
    [SerializeField]
    private Text carRatingV2;
    [SerializeField]
    private Button closeButton;

    [Header("OfferZone")]
    [SerializeField]
    private RawImage offerMainImage;
    [SerializeField]
    private Text purchaseTitle;
    [SerializeField]
    private Text titleCarV2;
    [SerializeField]
    private Text upgradesTitle;

    /// <summary>
    /// Set by Initialize and read again by the purchase click and the success handler.
    /// </summary>
    private SpecialOffer offer;

    public void Initialize(SpecialOffer offer)
    {
        Debug.Log("Initialize");
        this.offer = offer;
        // With a null offer no field is filled, though the null is still stored.
        if (offer != null)
        {
            GooglePlayProduct product = GameData.Instance.GameDataBase.GetGooglePlayProduct(offer.Price.GetStoreProductID());
            // More than three rewards select view 1, which puts car text and rating in the V2
            // fields; three or fewer select view 2, which uses a details slot and carRating.
            int view = 0;
            if (product.Rewards.Length > 3)
            {
                view = 1;
            }
            else
            {
                view = 2;
            }
            discount.text = $"{Localizator.Get("discount")} {string.Format(Localizator.Get("offer_sale"), product.Discount)}";
            title.text = Localizator.Get("offer_title");
            newPrice.text = product.Price;
            // The old price adds the discount back and truncates: IntPrice 100 with Discount 25
            // gives 100 * 1.25 = 125.
            oldPrice.text = ((int) (product.IntPrice * (1 + product.Discount / 100f))).ToString();
            purchaseTitle.text = Localizator.Get("buy");
            // Every slot is hidden first, so only the slots filled by rewards below stay visible;
            // null slots are skipped.
            foreach (var item in details)
            {
                if (item != null)
                {
                    item.gameObject.SetActive(false);
                }
            }
            offerMainImage.texture = Resources.Load<Texture2D>($"Offers/{ offer.imageName }_bg");
            Reward[] rewards = product.Rewards;
            // Rewards map to slots by position, so reward i fills details[i], and details must
            // have an entry for each Money reward or view-2 Car reward.
            for (int i = 0; i < rewards.Length; i++)
            {
                Reward reward = rewards[i];
                switch (reward.Type)
                {
                    case GiftType.Money:
                        if (details[i] != null)
                        {
                            details[i].text = $"+{reward.Value}";
                            details[i].gameObject.SetActive(true);
                        }
                        break;
                    case GiftType.Car:

                        string text;
                        // A Value of 0 picks the forever text; any other value is formatted into
                        // the x-races text.
                        if (reward.Value == 0)
                            text = Localizator.Get("daily_forever");
                        else
                            text = string.Format(Localizator.Get("daily_for_x_races"), reward.Value);

                        if (view == 2)
                        {
                            if (details[i] != null)
                            {
                                details[i].text = text;
                                details[i].gameObject.SetActive(true);
                            }
                            Automobile auto = GameData.Instance.GameDataBase.GetCarById(reward.SubIndex);
                            string rating = auto.K.ToString("0.00");
                            carRating.text = rating;
                        }
                        else
                        {
                            titleCarV2.text = text;
                            Automobile auto = GameData.Instance.GameDataBase.GetCarById(reward.SubIndex);

                            // The V2 rating adds 2.7 to K before formatting, so K 1.5 shows as
                            // 4.20.
                            string rating = (auto.K + 2.7f).ToString("0.00");
                            carRatingV2.text = rating;
                        }
                        break;
                    case GiftType.CarUpgrade:
                        upgradesTitle.text = Localizator.Get("upgrade_level_pro");
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public void onClick_purchase()
    {
        // Only InApp prices start a purchase; Gold, InGame and other types do nothing here.
        switch (offer.Price.MoneyType)
        {
            case MoneyType.InApp:
                // Listeners go on before the buy call so that its result events reach this popup.
                addInAppListeners();
                In_app_purchasing.Instance.BuyProduct(offer.Price.GetStoreProductID());
                break;
            case MoneyType.Gold:
                break;
            case MoneyType.InGame:
                break;
            default:
                break;
        }
    }

    private void addInAppListeners()
    {
        In_app_purchasing.OnPurchased += OnPurchased;
        In_app_purchasing.PurchaseFailed += OnPurchasedFailed;
    }

    private void removeInAppListeneres()
    {
        In_app_purchasing.OnPurchased -= OnPurchased;
        In_app_purchasing.PurchaseFailed -= OnPurchasedFailed;
    }

    private void OnPurchased(string productId)
    {
        // Listeners are removed on any success event, even one for another product id; in that
        // case the popup stays open but no longer listens.
        removeInAppListeneres();

        if(offer.Price.GetStoreProductID()== productId)
        {
            ProfileData.Instance.PlayerData.TakeOffer(offer.Id);

            OfferButton.Check();
            // Invokes the back button's click handlers and then destroys the popup, which also
            // runs OnDisable and clears CustomBack.
            UIPanelController.Instance.Back.onClick.Invoke();
            Destroy(this.gameObject);
            
        }
    }

    private void OnPurchasedFailed(Product product, PurchaseFailureReason failureReason)
    {
        removeInAppListeneres();
        
    }
    private void OnEnable()
    {
        // The close button serves as the back target only while the popup is enabled.
        UIPanelController.Instance.CustomBack = closeButton;
    }

    private void OnDisable()
    {
        UIPanelController.Instance.CustomBack = null;
    }
}
