/*
 * Pop-up for refilling fuel, reached through the static Show and Hide, which forward to the
 * instance set in Awake and do nothing before one exists. The timer text is pushed in through
 * UpdateTimer from the fuel controller's event. The count and the button states are redrawn on
 * show and whenever the player's fuel count changes. One unit comes from a rewarded ad; a full
 * refill goes through the purchase confirmation and is charged only in its callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FuelPanel : PopUp
{
    private static FuelPanel Instance;

    [SerializeField] private Text timer;
    [SerializeField] private Text fuelCount;
    [SerializeField] private Text fullPrice;

    [SerializeField] private Button get1FuelButton;
    [SerializeField] private Button getFullFuelButton;

    [SerializeField] private Text titleField;

    private static Action<string> acm;
    private static Action<string> acn;

    [SerializeField] Button closeButton;

    private void Awake()
    {
        Instance = this;

        // Subscribed here and dropped in OnDestroy, so the timer text keeps updating while the
        // panel is inactive.
        FuelController.OnChangedFuelTimer += UpdateTimer;
    }

    protected override void Start()
    {
        base.Start();
        ProfileData.Instance.PlayerData.OnChangeFuelCount += updateFuelCount;
        // The empty string fills the format's placeholder with nothing.
        titleField.text = string.Format(Localizator.Get("fuel_next_fuel_after"), string.Empty);
    }

    private void OnEnable()
    {
        if (UIPanelController.Instance != null)
        {
            // While the panel is enabled the back action is routed to the close button; OnDisable
            // removes it again.
            UIPanelController.Instance.CustomBack = closeButton;
        }
    }

    private void OnDisable()
    {
        PurchasePanel.onPurchased -= onPurchseFull;
        if (UIPanelController.Instance != null)
        {
            UIPanelController.Instance.CustomBack = null;
        }
    }

    private void OnDestroy()
    {
        ProfileData.Instance.PlayerData.OnChangeFuelCount -= updateFuelCount;
        FuelController.OnChangedFuelTimer -= UpdateTimer;
    }

    public void show()
    {
        base.show();
        updateFuelCount();
        fullPrice.text = GameData.Instance.GameDataBase.FuelData.RestoreFullPrice.PriceCount.ToString();
    }

    public static void Show()
    {
        if (Instance != null) Instance.show();
    }

    public static void Hide()
    {
        if (Instance != null) Instance.hide();
    }

    private void updateFuelCount(int count = 0)
    {
        // Puts the localized word first, then count over maximum, for example "<word> 3/5".
        fuelCount.text = string.Format("{2} {0}/{1}",
            ProfileData.Instance.PlayerData.FuelCount,
            GameData.Instance.GameDataBase.FuelData.MaxCount, Localizator.Get("fuel"));

        // A count at or above the maximum disables both offers and hides the timer's parent
        // object; any lower count shows the timer and re-enables them.
        if (ProfileData.Instance.PlayerData.FuelCount >= GameData.Instance.GameDataBase.FuelData.MaxCount)
        {
            get1FuelButton.interactable = false;
            getFullFuelButton.interactable = false;
            timer.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            timer.transform.parent.gameObject.SetActive(true);
            get1FuelButton.interactable = true;
            getFullFuelButton.interactable = true;
        }

    }

    public void onClick_getOne()
    {
        // The button stays disabled until the ad callback onWatch turns it back on, so a second
        // tap cannot start another ad in the meantime.
        get1FuelButton.interactable = false;
        AdvController.ShowRewardedAd(onWatch);
    }

    public void onClick_buyFull()
    {
        Price restoreFullPrice = GameData.Instance.GameDataBase.FuelData.RestoreFullPrice;
        // Funds are only checked here; the money is spent in onPurchseFull after the purchase
        // panel confirms.
        if (ProfileData.Instance.PlayerData.CheckMoney(restoreFullPrice.PriceCount, restoreFullPrice.MoneyType))
        {
            PurchasePanel.Show(onPurchseFull);
        }
        else
        {
            NotEnoughMoneyUI.Show(MoneyType.Gold);
        }
    }

    public static void UpdateTimer(string timerValue)
    {
        if (Instance != null) Instance.timer.text = timerValue;
    }

    private void onWatch()
    {
        get1FuelButton.interactable = true;
        ProfileData.Instance.PlayerData.AddFuel(1, DateTime.UtcNow);
        hide();
    }

    private void onPurchseFull()
    {
        Price restoreFullPrice = GameData.Instance.GameDataBase.FuelData.RestoreFullPrice;
        // Fuel is checked again at confirmation time, and the panel stays open if the tank is
        // already full. The amount added tops up exactly to the maximum: with a maximum of 5 and 2
        // held, 3 are added.
        if (ProfileData.Instance.PlayerData.FuelCount < GameData.Instance.GameDataBase.FuelData.MaxCount)
        {
            if (ProfileData.Instance.PlayerData.SpendMoney(restoreFullPrice.PriceCount, restoreFullPrice.MoneyType, MoneySource.Unknown))
            {
                ProfileData.Instance.PlayerData.AddFuel(
                    GameData.Instance.GameDataBase.FuelData.MaxCount - ProfileData.Instance.PlayerData.FuelCount,
                    DateTime.UtcNow);
            }
            hide();
        }
    }
}
