/*
 * Lists one premium product in the bank. On enable it hides itself if already owned, otherwise
 * fills its price and the premium bonus percentages, and it rechecks after every store purchase
 * while enabled. Buying goes through the store when the product has a store id, or through a
 * confirmation panel that spends in-game money.
 */
using UnityEngine;
using UnityEngine.UI;

public class PremiumBankItem : MonoBehaviour
{
    [SerializeField] public int productId;
    [SerializeField] public Text priceField;
    [SerializeField] private Text expPercentage;
    [SerializeField] private Text cashPercentage;
    [SerializeField] private Text fuelPercentage;

    private void OnEnable()
    {
        In_app_purchasing.OnPurchased += onPurchased;
        checkIfAlreadyPurchased();
        if (expPercentage != null)
        {
            // Factors are fractions, so 0.25 displays as 25%, truncated toward zero.
            expPercentage.text = string.Format("{0}%", (int) (GameData.Instance.GameDataBase.PremiumExpFactor * 100));
        }

        if (cashPercentage != null)
        {
            cashPercentage.text = string.Format("{0}%", (int) (GameData.Instance.GameDataBase.PremiumSilverFactor * 100));
        }

        if (fuelPercentage != null)
        {
            fuelPercentage.text = string.Format("{0}%", (int) (GameData.Instance.GameDataBase.PremiumSilverFactor * 100));
        }
    }

    void OnDisable()
    {
        In_app_purchasing.OnPurchased -= onPurchased;
    }

    public void onClick_open()
    {
        PremPanel.Show(this);
    }

    public void onClick_purchase()
    {
        var product = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);

        if (product != null)
        {
            // A non-empty store id always takes precedence over any in-game price.
            if (!string.IsNullOrEmpty(product.GetStoreProductID()))
            {
                In_app_purchasing.Instance.BuyProduct(product.GetStoreProductID());
            }
            else if (product.IngamePrice != null)
            {
                PurchasePanel.Show(() =>
                {
                    // Rewards are granted only if SpendMoney succeeds. On failure the premium
                    // panel closes and the not-enough-money pop-up opens for the price's currency.
                    if (ProfileData.Instance.PlayerData.SpendMoney(product.IngamePrice.PriceCount,
                        product.IngamePrice.MoneyType, MoneySource.Unknown))
                    {
                        foreach (var reward in product.Rewards)
                        {
                            reward.TakeReward(MoneySource.Unknown);
                        }
                        
                        PremPanel.HideForItem(this);
                    }
                    else
                    {
                        NotEnoughMoneyUI.Show(product.IngamePrice.MoneyType);
                        PremPanel.Hide();
                    }
                });
            }
        }        
    }

    void onPurchased(string productId)
    {
        var product = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);
        // The panel closes for this item whenever the purchased id resolves to a known product
        // with that store id; the item then rechecks whether it is owned.
        if (product != null && product.GetStoreProductID() == productId)
        {
            PremPanel.HideForItem(this);
        }
        
        checkIfAlreadyPurchased();
    }

    void checkIfAlreadyPurchased()
    {
        GooglePlayProduct product = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);
        // Binds as (known and store-purchased) or premium active for the first reward's SubIndex,
        // so an active premium of that kind hides the item even without a store purchase.
        if (product != null && In_app_purchasing.isProductAlreadyPurchased(product.GetStoreProductID()) || ProfileData.Instance.PlayerData.IsPremiumActive(product.Rewards[0].SubIndex))
        {
            gameObject.SetActive(false);
            return;
        }

        if (!string.IsNullOrEmpty(product.GetStoreProductID()))
        {
            priceField.text = product.Price;
        }
        else if (product.IngamePrice != null)
        {
            priceField.text = product.IngamePrice.PriceCount.ToString();
        }
    }
}
