/*
 * Offers the no-ads purchase. On enable, the object deactivates itself if no-ads is already owned.
 * Otherwise it shows the localized name and the store price.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseNoADS : MonoBehaviour
{
    public Text NameID;
    public int productId;
    public Text price;
    void OnEnable()
    {

        if (ProfileData.Instance.GetIsNoADS()) //Отключаем ID если Нет Рекламы куплена!
        {
            gameObject.SetActive(false);
        }
        else
        {
            NameID.text = Localizator.Get("no_ads");
            price.text = GameData.Instance.GameDataBase.GetGooglePlayProduct("no_ads").Price;
        }
    }
    public void onClick()
    {
        Callback(BankUI.OnClick_item);
        // The ownership check runs again after the click, so the button hides once no-ads is
        // recorded as bought.
        OnEnable();
    }
    public void Callback(System.Action<int> action)
    {
        action.Invoke(productId);
    }
    public void OnClick_InMenu()
    {
        GooglePlayProduct product1 = GameData.Instance.GameDataBase.GetGooglePlayProduct(productId);
        // The purchase goes ahead only when the product has a non-empty store ID. Otherwise the
        // click does nothing.
        if (!string.IsNullOrEmpty(product1.GetStoreProductID()))
        {
            In_app_purchasing.Instance.BuyProduct(productId);
        }
    }
}
