/*
 * Shows the key bundle's price and the player's key count, and buys product productId on click.
 * Both texts refresh after any purchase that In_app_purchasing reports while this is enabled.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class KeyPurchaseButton : MonoBehaviour
{
    [SerializeField] private Text quantityField;
    [SerializeField] private Text priceField;
    [SerializeField] private int productId = 50;

    void OnEnable()
    {
        updateUI();
        In_app_purchasing.OnPurchased += onProductPurchased;
    }

    void OnDisable()
    {
        In_app_purchasing.OnPurchased -= onProductPurchased;
    }

    /// <summary>
    /// The purchased product's id is ignored; every purchase triggers a refresh.
    /// </summary>
    void onProductPurchased(string productId)
    {
        updateUI();
    }

    void updateUI()
    {
        GooglePlayProduct product = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);
        priceField.text = product.Price;
        quantityField.text = string.Format(Localizator.Get("key_number"), ProfileData.Instance.PlayerData.PlayerKeys);
    }

    public void onClick()
    {
        In_app_purchasing.Instance.BuyProduct(productId);
    }
}
