/*
 * Fills a shop tile for one database product: the reward amount and currency, either a real-money
 * price or an in-game price with its icon, and at most one promotion line. The fill runs in Start
 * and again on each language-change event, and OnDestroy removes the handler. FirstPurchaseBonus
 * is read on every fill and takes precedence over bonus and discount. It also keeps the best-offer
 * badge hidden. A click forwards the database product index to the bank UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class InitializeInAppPrice : MonoBehaviour {
    [SerializeField]
    private Text priceField;
    [SerializeField]
    private int productId;
    [SerializeField]
    private Text countField;
    [SerializeField]
    private Text moneyTypeField;
    [SerializeField]
    private Text bottomText;
    [SerializeField]
    private Text oldPrice;
    [SerializeField]
    private Text oldReward;
    [SerializeField]
    private Color bonusColor;
    [SerializeField]
    private Color discountColor;
    [SerializeField]
    private GameObject bestOffer;
    [SerializeField]
    private Image moneyIcon;

    /// <summary>
    /// Looked up through the database on every read; nothing is cached.
    /// </summary>
    public string ProductID {
        get { return GameData.Instance.GameDataBase.GetGooglePlayProduct(productId).GetStoreProductID(); }
    }

    public bool FirstPurchaseBonus { get; set; }

    // Use this for initialization
    void Start() {
        updateTranslations();
        Localizator.onLanguageUpdated += updateTranslations;
    }

    void OnDestroy() {
        Localizator.onLanguageUpdated -= updateTranslations;
    }

    public void updateTranslations() {
        GooglePlayProduct product = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);

        // Only the first reward is displayed. A money type other than these two leaves the label's
        // previous text.
        switch ((MoneyType)product.Rewards[0].SubIndex) {
            case MoneyType.Gold:
                moneyTypeField.text = Localizator.Get("gold");
                break;
            case MoneyType.InGame:
                moneyTypeField.text = Localizator.Get("money");
                break;
        }

        // A non-empty store price string wins and hides the coin icon. Otherwise an in-game price
        // shows its count and icon. With neither, the price text keeps its old value.
        if (!string.IsNullOrEmpty(product.Price)) {
            priceField.text = product.Price;
            if (moneyIcon != null) moneyIcon.gameObject.SetActive(false);
        } else if (product.IngamePrice != null) {
            priceField.text = product.IngamePrice.PriceCount.ToString();
            if (moneyIcon != null) {
                moneyIcon.gameObject.SetActive(true);
                moneyIcon.sprite = BuyManager.GetPriceIcon(product.IngamePrice);
            }
        } 

        countField.text = product.Rewards[0].Value.ToString();
        // Each fill hides the old price, the old reward and the badge first, so a product whose
        // promotion ended does not keep stale values.
        oldPrice.gameObject.SetActive(false);
        oldReward.gameObject.SetActive(false);
        bestOffer.SetActive(false);
        
        if (FirstPurchaseBonus) {
            oldReward.gameObject.SetActive(true);
            oldReward.text = product.Rewards[0].Value.ToString();
            // The first-purchase bonus shows double the reward, for example 5000 becomes 10000.
            // The base amount appears as the old reward.
            countField.text = (product.Rewards[0].Value * 2f).ToString();
            bottomText.gameObject.SetActive(true);
            bottomText.color = bonusColor;

            bottomText.text = string.Format(Localizator.Get("first_purchase_bonus"));
        } else if (product.Bonus > 0) {
            oldReward.gameObject.SetActive(true);
            // The stored reward already includes the bonus, so the base is recovered by division
            // and truncated to thousands. With Bonus 20 and a reward of 13000, 13000/1.2 is about
            // 10833, which is shown as 10000.
            float percentBonus = (100 + product.Bonus) / 100f;
            float originalMoney = product.Rewards[0].Value / percentBonus;
            originalMoney = (int)(originalMoney / 1000) * 1000;
            oldReward.text = originalMoney.ToString();
            bottomText.gameObject.SetActive(true);
            bottomText.color = bonusColor;
            bottomText.text = string.Format(Localizator.Get("bonus"), product.Bonus);
        } else if (product.Discount > 0) {
            oldPrice.gameObject.SetActive(true);
            // The stored price is the discounted one, so the shown old price is price divided by
            // (1 - Discount/100). IntPrice 75 with Discount 25 gives 75/0.75 = 100, formatted
            // without decimals.
            float percentDiscount = (100 - product.Discount) / 100f;
            if (!string.IsNullOrEmpty(product.Price)) {
                oldPrice.text = (product.IntPrice / percentDiscount).ToString("#0");
            } else if (product.IngamePrice != null) {
                oldPrice.text = (product.IngamePrice.PriceCount / percentDiscount).ToString("#0");
            }
            bottomText.gameObject.SetActive(true);
            bottomText.color = discountColor;
            bottomText.text = string.Format("{0} {1}%", Localizator.Get("discount"), product.Discount);
        } else {
            bottomText.gameObject.SetActive(false);
        }
        
        // The badge replaces the bonus or discount line, except while the first-purchase bonus
        // applies.
        if (product.BestOffer && !FirstPurchaseBonus) {
            bestOffer.SetActive(true);
            bottomText.gameObject.SetActive(false);
        } 
    }

    public void onClick() {
        BankUI.OnClick_item(productId);
    }
}
