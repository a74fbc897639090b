/*
 * Drives the single offer button that advertises either a timed offer or a special offer, never
 * both, because each Show overload clears the other field. The button's prices, sale badge, title
 * and background are rebuilt from the store product's price and discount on every show and every
 * language change. For timed offers, a once-per-second tick in LateUpdate recounts the remaining
 * time and hides the button when it runs out. Clicking instantiates the matching pop-up prefab on
 * top of the enclosing canvas.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class OfferButton : MonoBehaviour
{
    static OfferButton Instance;
    
    [SerializeField] private GameObject chestButton;
    [SerializeField] private Text title;
    [SerializeField] private Text timer;
    [SerializeField] private Text sale;
    [SerializeField] private OfferPopUpManager offerPopupPrefab;
    [SerializeField] private SpecialOfferBankPopup SpecialOfferPopupPrefab;
    [SerializeField] private Image background;
    [SerializeField] private Text oldPrice;
    [SerializeField] private Text newPrice;

    Offer offer;
    SpecialOffer specialOffer;

    public static bool IsActive(int offerId)
    {
        return Instance != null && Instance.offer != null && Instance.offer.Id == offerId;
    }

    void Awake()
    {
        Instance = this;
    }
    
    static bool showThisRun;

    public void Show(Offer offer)
    {
        specialOffer = null;
        this.offer = offer;
        show();
    }
    
    public void Show(SpecialOffer specialOffer)
    {
        this.offer = null;
        this.specialOffer = specialOffer;
        show();
    }

    /// <summary>
    /// Shows the button and immediately opens its pop-up, as a click would.
    /// </summary>
    public static void ShowStatic(Offer offer)
    {
        if (Instance != null)
        {
            Instance.Show(offer);
            Instance.onClick();
        }
    }
    
    public static void ShowStatic(SpecialOffer offer)
    {
        if (Instance != null)
        {
            Instance.Show(offer);
            Instance.onClick();
        }
    }

    
    void show()
    {
        gameObject.SetActive(true);
        updateTranslations();
    }

    private void Start()
    {
        // Subscribed for the object's whole lifetime rather than only while enabled, so texts are
        // refreshed even while the button is hidden.
        Localizator.onLanguageUpdated += updateTranslations;
    }

    private void OnDestroy()
    {
        Localizator.onLanguageUpdated -= updateTranslations;
    }


    private void updateReward()
    {
        updateTranslations();
    }

    public void showPopup(Offer offer)
    {
        OfferPopUpManager offerPopup = Instantiate(offerPopupPrefab, gameObject.GetComponentInParent<Canvas>().transform);
        // Moving it to the last sibling draws the pop-up above every other child of the canvas.
        offerPopup.transform.SetAsLastSibling();
        offerPopup.Initialize( offer);
        updateTimeUI();
    }
    
    public void showPopup(SpecialOffer offer)
    {
        SpecialOfferBankPopup specialOfferBankPopup = Instantiate(SpecialOfferPopupPrefab, gameObject.GetComponentInParent<Canvas>().transform);
        specialOfferBankPopup.transform.SetAsLastSibling();
        specialOfferBankPopup.Initialize( specialOffer);
    }
    

    public void onClick()
    {
        if (offer != null)
        {
            showPopup(offer);
        }
        else if (specialOffer != null)
        {
            showPopup(specialOffer);
        }
        else
        {
            // With neither offer set there is nothing to open, so the button hides itself.
            gameObject.SetActive(false);;
        }
       


    }

    void updateTranslations()
    {
        if (offer != null)
        {
            var googlePlayProduct =
                GameData.Instance.GameDataBase.GetGooglePlayProduct(offer.Price.GetStoreProductID());
            newPrice.text = googlePlayProduct.Price;
            // The displayed old price is the store's integer price scaled up by the discount and
            // truncated: IntPrice 100 with Discount 25 gives (int)(100 × 1.25) = 125.
            oldPrice.text =
                ((int) ((googlePlayProduct.IntPrice) *
                        (1f + googlePlayProduct.Discount / 100f))).ToString();
            sale.text =
                string.Format(Localizator.Get("offer_sale"), googlePlayProduct.Discount);
            title.text = Localizator.Get("offer_title");
            timer.gameObject.SetActive(true);
            background.sprite = Resources.Load<Sprite>("Offers/" + offer.imageName + "_button");
        }
        else if (specialOffer != null)
        {
            var googlePlayProduct =
                GameData.Instance.GameDataBase.GetGooglePlayProduct(specialOffer.Price.GetStoreProductID());
            newPrice.text = googlePlayProduct.Price;
            oldPrice.text =
                ((int) ((googlePlayProduct.IntPrice) *
                        (1f + googlePlayProduct.Discount / 100f))).ToString();
            sale.text =
                string.Format(Localizator.Get("offer_sale"), googlePlayProduct.Discount);
            timer.gameObject.SetActive(false);
            title.text = Localizator.Get("offer_title");
            background.sprite = Resources.Load<Sprite>("Offers/" + specialOffer.imageName + "_button");
        }
    }

    /// <summary>
    /// Starting far above one second makes the first LateUpdate refresh the timer at once instead
    /// of after a second.
    /// </summary>
    float timeFromLastUpdate = 999f;

    void LateUpdate()
    {
        if (offer != null)
        {
            timeFromLastUpdate += Time.deltaTime;
            if (timeFromLastUpdate >= 1f)
            {
                timeFromLastUpdate = 0;
                updateTimeUI();
            }
        }
    }

    void updateTimeUI()
    {
        var takenOffer = ProfileData.Instance.PlayerData.GetOfferData(offer.Id);
        // The countdown ends SecDuration seconds after the offer's recorded start, the same stored
        // start that getTimeOffer uses to decide availability.
        var usedTime = new System.DateTime(takenOffer.dateTicks, System.DateTimeKind.Utc);
        var endTime =
            usedTime.AddSeconds(offer.SecDuration);
        var timeLeft = (endTime - System.DateTime.UtcNow).TotalSeconds;
        if (timeLeft > 0)
        {
            // Splits the remaining seconds into hours, minutes and seconds for the localized
            // pattern; 3725 seconds gives 1, 2 and 5.
            var timerText = string.Format(
                Localizator.Get("offer_time"),
                (int) ((timeLeft) / 60 / 60),
                (int) (((timeLeft) / 60) % 60),
                (int) (((timeLeft) % 60)));
            timer.text = timerText;
        }
        else 
        {
            // Hiding also halts the countdown, since Unity does not call LateUpdate on inactive
            // objects.
            gameObject.SetActive(false);
        }
    }

    IEnumerator showPopup()
    {
        // Waits briefly, presses the panel's Back button, then lets one frame pass so the pop-up
        // opens a frame after the back action.
        yield return new WaitForSeconds(0.2f);
        UIPanelController.Instance.Back.onClick.Invoke();
        yield return null;
        onClick();
    }

    public static void Check()
    {
        // Re-reads the product prices for the current offer; OfferPopUpManager calls this after a
        // successful purchase.
        Instance.updateTranslations();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
