/*
 * Drives the bank screen. Each of the four tab buttons shows its own panel and disables itself.
 * Product clicks go either straight to a store purchase or, for items priced in game currency,
 * through a confirmation panel first. The static wrappers forward to the single instance
 * registered in Awake and do nothing when none exists. The Offer tab and its panel are optional
 * and are skipped when unassigned. Disabling the screen resets Time.timeScale to 1 and removes the
 * onPurchased handler.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BankUI : MonoBehaviour {

    [SerializeField] private Button Silver;
    [SerializeField] private Button Gold;
    [SerializeField] private Button Offer;
    [SerializeField] private Button Premiums;
    [SerializeField] private GameObject panelSilver;
    [SerializeField] private GameObject panelGold;
    [SerializeField] private GameObject panelOffers;
    [SerializeField] private GameObject panelPremiums;
    [SerializeField] private RectTransform backButton;

    /// <summary>
    /// Product chosen by the last item click; onClick_purchase reads it later, after the
    /// confirmation panel returns.
    /// </summary>
    private int productId;

    public static BankUI Instance = null;

    void Awake()
    {
        Instance = this;
    }

    void OnDisable()
    {
        PurchasePanel.onPurchased -= onClick_purchase;

        Time.timeScale = 1;
    }

    public static void OnClick_item(int productId)
    {
        if (Instance != null)
        {
            Instance.onClick_item(productId);
        }
    }

    /// <summary>
    /// Pins the back button to its anchor every frame, after Update has run, so any position set
    /// earlier in the frame is overwritten.
    /// </summary>
    void LateUpdate()
    {
        if (backButton != null)
        {
            backButton.anchoredPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// A non-empty store product ID sends a real-money purchase straight to the store. Otherwise,
    /// only when an in-game price exists, the player must confirm first. Items with neither do
    /// nothing.
    /// </summary>
    void onClick_item(int productId)
    {
        this.productId = productId;
        GooglePlayProduct product = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);

        if (!string.IsNullOrEmpty(product.GetStoreProductID()))
        {
            In_app_purchasing.Instance.BuyProduct(productId);
        }
        else if (product.IngamePrice != null)
        {
            PurchasePanel.Show(onClick_purchase);
        }
    }

    /// <summary>
    /// Looks the product up again by the stored productId and checks that the player holds
    /// IngamePrice in its money type. It then still buys through In_app_purchasing. If the check
    /// fails, the not-enough-money popup opens on gold whatever the price's money type.
    /// </summary>
    public void onClick_purchase()
    {
        GooglePlayProduct product = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);
        if (ProfileData.Instance.PlayerData.CheckMoney(product.IngamePrice.PriceCount, product.IngamePrice.MoneyType))
        {
            In_app_purchasing.Instance.BuyProduct(productId);
        }
        else
        {
            NotEnoughMoneyUI.Show(MoneyType.Gold);
        }
    }

    /// <summary>
    /// Every tab method follows one pattern: the pressed tab becomes non-interactable to mark it as
    /// selected, the other tabs are enabled, and only its panel stays active.
    /// </summary>
    public void onClick_silver()
    {
        Gold.interactable = true;
        Silver.interactable = false;

        if (this.Offer != null)
        {
            this.Offer.interactable = true;
        }

        Premiums.interactable = true;

        panelSilver.SetActive(true);
        panelGold.SetActive(false);

        if (panelOffers != null)
        {
            panelOffers.SetActive(false);
        }

        panelPremiums.SetActive(false);
    }

    public void onClick_gold()
    {
        Gold.interactable = false;

        if (this.Offer != null)
        {
            this.Offer.interactable = true;
        }

        Silver.interactable = true;
        Premiums.interactable = true;

        panelSilver.SetActive(false);
        panelGold.SetActive(true);

        if (panelOffers != null)
        {
            panelOffers.SetActive(false);
        }

        panelPremiums.SetActive(false);
    }

    public void onClick_offers()
    {
        if (this.Offer != null)
        {
            this.Offer.interactable = false;
        }

        Gold.interactable = true;
        Silver.interactable = true;
        Premiums.interactable = true;

        panelSilver.SetActive(false);
        panelGold.SetActive(false);

        if (panelOffers != null)
        {
            panelOffers.SetActive(true);
        }

        panelPremiums.SetActive(false);
    }

    public void onClick_premiums()
    {
        if (this.Offer != null)
        {
            this.Offer.interactable = true;
        }

        Gold.interactable = true;
        Silver.interactable = true;
        Premiums.interactable = false;

        panelSilver.SetActive(false);
        panelGold.SetActive(false);

        if (panelOffers != null)
        {
            panelOffers.SetActive(false);
        }

        panelPremiums.SetActive(true);
    }

    public static void ShowGold()
    {
        if (Instance != null)
        {
            Instance.onClick_gold();
        }
    }

    public static void ShowSilver()
    {
        if (Instance != null)
        {
            Instance.onClick_silver();
        }
    }

    public static void ShowOffers()
    {
        if (Instance != null)
        {
            Instance.onClick_offers();
        }
    }

    public static void ShowPrems()
    {
        if (Instance != null)
        {
            Instance.onClick_premiums();
        }
    }

    /// <summary>
    /// Asks the tournament UI to hide its temporary back control whenever the bank is enabled, if
    /// that UI exists.
    /// </summary>
    void OnEnable()
    {
        if (UITournament.Instance != null)
        {
            UITournament.HideTempBack();
        }
    }
}
