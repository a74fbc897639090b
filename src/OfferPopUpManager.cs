/*
 * Runs the pop-up for one timed offer. Initialize fills the discount, prices, background image and
 * one text per reward, while a coroutine started on enable refreshes the countdown every second
 * and hides the pop-up when the offer expires. While enabled, the pop-up takes over the back
 * action through UIPanelController. Buying goes through In_app_purchasing, with listeners attached
 * for one attempt only; a matching purchase marks the offer taken, refreshes OfferButton and
 * destroys the pop-up.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class OfferPopUpManager : MonoBehaviour
{
    static OfferPopUpManager Instance;
    /// <summary>
    /// Uses Unity's overloaded null check, so it turns false once the last pop-up has been
    /// destroyed, even though Instance is never reassigned to null.
    /// </summary>
    public static bool IsShowing => Instance != null;


    [Header("Discount announcement")] public Text discount;
    [SerializeField] Text oldPrice;
    [SerializeField] Text newPrice;
    [SerializeField] Image priceLine;
    [SerializeField] Text title;
    [SerializeField] Text[] details;
    [SerializeField] Text carRating;
    [SerializeField] Sprite silverIcon;
    [SerializeField] Sprite goldIcon;
    [SerializeField] private Shadow titleShadow;

    [Space(10f)]
    [Header("OfferZone")] 
    [SerializeField]Text timerField;
    [SerializeField] GameObject timerBackground;
    [SerializeField] Text offerCostTxt;
    [SerializeField] RawImage offerMainImage;
    [SerializeField] Text purchaseTitle;
    [SerializeField] private Button closeButton;

    void Awake()
    {
        Instance = this;
    }

    Offer offer;

    public static void SetTime(string t)
    {
        if (Instance != null)
        {
            Instance.timerField.text = t;
        }
    }

    private void OnEnable()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(updateTime());

            UIPanelController.Instance.CustomBack = closeButton;
        }
    }

    private void OnDisable()
    {
        UIPanelController.Instance.CustomBack = null;
    }

    IEnumerator updateTime()
    {
        // Skipping one frame matters because Instantiate runs OnEnable before the caller reaches
        // Initialize. The first refresh therefore sees the assigned offer instead of null.
        yield return null;
        // Unity stops this loop when the object is deactivated, and OnEnable starts a fresh one.
        while (true)
        {
            updateTimeUI();
            yield return new WaitForSeconds(1f);
        }
    }

    void updateTimeUI()
    {
        if (offer != null)
        {
            var dateTakenOffer = ProfileData.Instance.PlayerData.GetOfferData(offer.Id);
            // Same countdown rule as OfferButton: the end is the recorded start plus SecDuration,
            // shown as hours, minutes and seconds.
            var usedTime = new System.DateTime(dateTakenOffer.dateTicks, System.DateTimeKind.Utc);
            var endTime =
                usedTime.AddSeconds(offer.SecDuration);
            var timeLeft = (endTime - System.DateTime.UtcNow).TotalSeconds;

            if (timeLeft > 0)
            {
                var timerText = string.Format(
                    Localizator.Get("offer_time"),
                    (int) ((timeLeft) / 60 / 60),
                    (int) (((timeLeft) / 60) % 60),
                    (int) (((timeLeft) % 60)));
                SetTime(timerText);
            }
            else 
            {
                // Deactivation also stops the countdown coroutine and releases the custom back
                // button through OnDisable.
                gameObject.SetActive(false);
            }
        }
    }


    public void Initialize(Offer offer)
    {
        this.offer = offer;
        if (offer != null)
        {
            var tempColor = titleShadow.effectColor;
            // Only the offer whose Id is 3 shows the timer backdrop and an opaque title shadow;
            // every other offer gets a transparent shadow and no backdrop.
            if (offer.Id == 3)
            {
                tempColor.a = 1f;
                timerBackground.SetActive(true);
            }
            else
            {
                tempColor.a = 0;
                timerBackground.SetActive(false);
            }

            titleShadow.effectColor = tempColor;

            var googlePlayProduct = GameData.Instance.GameDataBase.GetGooglePlayProduct(offer.Price.GetStoreProductID());
            discount.text = string.Format("{0} {1}", Localizator.Get("discount"), string.Format(Localizator.Get("offer_sale"), googlePlayProduct.Discount));
            title.text = Localizator.Get("offer_title");
            newPrice.text = googlePlayProduct.Price;
            // Here the old price is recovered by undoing the discount: IntPrice 75 with Discount
            // 25 gives (int)(75 / 0.75) = 100.
            oldPrice.text = 
                ((int) ((googlePlayProduct.IntPrice) / (1f - googlePlayProduct.Discount / 100f))).ToString();
            purchaseTitle.text = Localizator.Get("buy");

            foreach (var detail in details)
            {
                if (detail != null)
                {
                    detail.gameObject.SetActive(false);
                }
            }

            Debug.Log("Offers/" + offer.imageName + "_bg");
            offerMainImage.texture = Resources.Load<Texture2D>("Offers/" + offer.imageName + "_bg"); 

            var rewards = GameData.Instance.GameDataBase.GetGooglePlayProduct(offer.Price.GetStoreProductID()).Rewards;
            // Reward i always writes into details[i], so details needs at least as many entries as
            // the product has rewards. Slots are hidden beforehand, and reward types other than
            // money and car leave their slot hidden.
            for (int i = 0; i < rewards.Length; i++)
            {
                Reward reward = rewards[i];

                switch (reward.Type)
                {
                    case GiftType.Money:
                        if (details[i] != null)
                        {
                            details[i].text = "+" + reward.Value;
                            details[i].gameObject.SetActive(true);
                        }

                        break;
                    case GiftType.Car:
                        if (details[i] != null)
                        {
                            // Value 0 selects the daily_forever text; any other value, such as 5,
                            // fills the daily_for_x_races pattern.
                            if (reward.Value == 0)
                            {
                                details[i].text = Localizator.Get("daily_forever");
                            }
                            else
                            {
                                details[i].text = string.Format(Localizator.Get("daily_for_x_races"), reward.Value);
                            }

                            details[i].gameObject.SetActive(true);
                        }

                        Automobile car = GameData.Instance.GameDataBase.GetCarById(reward.SubIndex);
                        // When several car rewards exist, the rating shown is the last one's K,
                        // with two decimals.
                        carRating.text = car.K.ToString("0.00");
                        break;
                }
            }
        }
    }

    public void onClick_purchase()
    {
        switch (offer.Price.MoneyType)
        {
            case MoneyType.InApp:
                // Listeners are attached before the purchase starts so the result event cannot be
                // missed.
                addInAppListeners();
                In_app_purchasing.Instance.BuyProduct(offer.Price.GetStoreProductID());
                break;
            case MoneyType.Gold:
                break;
            case MoneyType.InGame:
                break;
        }
    }

    void addInAppListeners()
    {
        In_app_purchasing.OnPurchased += OnPurchased;
        In_app_purchasing.PurchaseFailed += OnPurchasedFailed;
    }

    void removeInAppListeneres()
    {
        In_app_purchasing.OnPurchased -= OnPurchased;
        In_app_purchasing.PurchaseFailed -= OnPurchasedFailed;
    }

    void OnPurchased(string productId)
    {
        // Listeners come off on the first purchase event whatever its product, so each click
        // handles one result.
        removeInAppListeneres();
        if (offer.Price.GetStoreProductID() == productId)
        {
            
            ProfileData.Instance.PlayerData.TakeOffer(offer.Id);
            OfferButton.Check();
            Destroy(gameObject);
            
        }
    }

    void OnPurchasedFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A failed purchase only detaches the listeners; the pop-up stays open for another
        // attempt.
        removeInAppListeneres();
    }
}
