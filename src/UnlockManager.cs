/*
 * Unlocks content for one key plus an optional price. If the player can pay, it spends both and
 * calls readyToUnlock at once. Otherwise it opens UnlockPopup with a store product to buy. That
 * product is a money lot sized to the shortfall when the price can't be met, or the key product
 * when only the key is missing.
 */
using System;
using UnityEngine;

public class UnlockManager
{
    public static void ShowUnlockUI(UnlockManager.LockedContentType contentType, Action readyToUnlock, Price price = null)
    {
        GooglePlayProduct keyGoogleProduct = GameData.GetKeyGoogleProduct();
        if (price != null)
        {
            if (!ProfileData.Instance.PlayerData.CheckMoney(price))
            {
                // The shortfall picks the money lot and is also shown in the popup text.
                int notEnoughMoneyPart = ProfileData.Instance.PlayerData.GetNotEnoughMoneyPart(price);
                GooglePlayProduct moneyLotFor = GameData.GetMoneyLotFor(notEnoughMoneyPart, price.MoneyType);
                UnlockPopup.Show(contentType, moneyLotFor, price, notEnoughMoneyPart, readyToUnlock);
            }
            else if (!ProfileData.Instance.PlayerData.CheckMoney(1, MoneyType.Key))
            {
                UnlockPopup.Show(contentType, keyGoogleProduct, price, readyToUnlock);
            }
            else
            {
                ProfileData.Instance.PlayerData.SpendMoney(1, MoneyType.Key, MoneySource.Unknown);
                ProfileData.Instance.PlayerData.SpendMoney(price, MoneySource.Unknown);
                readyToUnlock();
            }
        }
        else if (ProfileData.Instance.PlayerData.CheckMoney(1, MoneyType.Key))
        {
            ProfileData.Instance.PlayerData.SpendMoney(1, MoneyType.Key, MoneySource.Unknown);
            readyToUnlock();
        }
        else
        {
            UnlockPopup.Show(contentType, keyGoogleProduct, readyToUnlock);
        }
    }

    public enum LockedContentType
    {
        track,
        mode,
        car
    }
}
