/*
 * Buy-and-rent bar for the car selected in the auto store. AddListenersAuto clears every button,
 * has AddPrices fill texts and icons and choose the visible block, then wires each button through
 * PriceAuto. A click records its price and rent count in shared fields and routes to an offer, the
 * unlock UI, a confirmation popup or onClick_yes. onClick_yes either spends in-game money or
 * starts an in-app purchase, and the result of that purchase arrives through In_app_purchasing
 * events.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Wraps a button whose child 0 holds the price Text and child 1 the coin Image, and the setters
/// depend on that child order. Copies of this struct still change the same button because btn is a
/// reference.
/// </summary>
[Serializable]
public struct RentButton
{
    public Button btn;

    public string textPrice
    {
        set
        {
            btn.transform.GetChild(0).GetComponent<Text>().text = value;
        }
    }
    public Sprite imageCoin
    {
        set
        {
            btn.transform.GetChild(1).GetComponent<Image>().sprite = value;
        }
    }

    public void hideCoin()
    {
        btn.transform.GetChild(1).gameObject.SetActive(false);
    }

    public void showCoin()
    {
        btn.transform.GetChild(1).gameObject.SetActive(true);
    }
}

public class RentBar : MonoBehaviour
{
	public static RentBar Instance;

	public RentButton For5Track;
	public RentButton For10Track;
	public RentButton Full;
	public RentButton Details;
    public RentButton Offer;
    public Text DetailsCountField;
    public Image DetailsCarImage;
    public GameObject DetailsHeader;
    public GameObject DetailsNotEnough;
    public GameObject DetailsPurchase;
    public GameObject CareerBlock;

    public Text detailsTip;
    
    /// <summary>
    /// "Auto" means a full purchase, and any other value is a track count such as "5" or "10". Both
    /// fields are set by the last clicked button and must be set before onClick_yes reads them.
    /// </summary>
    private string currentCountRent;

    private Price currentPrice;


    private void Awake()
	{
		Instance = this;
		gameObject.SetActive(false);
	}

	private void onClick_yes()
	{
        if (currentPrice.MoneyType != MoneyType.InApp)
        {
			// A full purchase spends under MoneySource.FullCar and a rent under NitroCar. If
			// spending fails, nothing is bought or reported.
			if (ProfileData.Instance.PlayerData.SpendMoney(currentPrice, currentCountRent == "Auto" ? MoneySource.FullCar : MoneySource.NitroCar))
			{
				if (currentCountRent == "Auto")
				{
					PurchaseUI.Instance.Purchase(currentCountRent, AutoStoreUIController.Instance.GetCurrentCarId());
					AchivementsController.TriggerCarPurchase();
					AssessmentPanel.ShowRateFast();
				}
				else
				{
					PurchaseUI.Instance.Rent(currentCountRent, AutoStoreUIController.Instance.GetCurrentCarId());
				}

                CarData d = ProfileData.Instance.PlayerData.CarsFixed[DataBase.PlayerData.GetCarKey(AutoStoreUIController.Instance.GetCurrentCarId())];
                // The analytics value is the rented track count, e.g. "10" gives 10, while a full
                // purchase sends 0 with rentType FULL.
                AnalyticsManager.Send(new Analytics_Car() { carName = d.Id, playerLevel = ProfileData.Instance.PlayerData.PlayerLevel, source="purchase", rentType = currentCountRent == "Auto" ? "FULL" : "RENT", value= currentCountRent == "Auto" ? 0 : int.Parse(currentCountRent) });
            }
        }
		else
		{
			// Listeners are added before the purchase starts so that the result events reach this
			// bar. Both result handlers remove them again.
			addInAppListeners();
			ProcessOverlay.Show();
			In_app_purchasing.Instance.BuyProduct(currentPrice.GetStoreProductID());
		}
	}

	private void PriceAuto(Price price, RentButton rent, string countRent)
	{
		// The closure captures this button's own price and count and copies them into the shared
		// fields on click.
		rent.btn.onClick.AddListener(() =>
		{
            currentPrice = price;
            currentCountRent = countRent;
            Automobile carData = GameData.Instance.GameDataBase.GetCarById(AutoStoreUIController.Instance.GetCurrentCarId());
		    // Cars tied to a special offer are never bought here, and the click only opens an
		    // offer.
		    if (carData.FromSpecialOffer != 0)
		    {
			    SpecialOffer sOffer = GameData.Instance.GameDataBase.GetSpecialOffer(carData.FromSpecialOffer);
                Offer offer = sOffer != null ? GameData.Instance.GameDataBase.GetOffer(sOffer.RelatedOffer) : null;
                // The related timed offer is used while it is active for the player's install
                // date. Otherwise the special offer itself shows, and if that is missing nothing
                // happens.
                if (offer != null && offer.IsActive(ProfileData.Instance.PlayerData.GetInstallDate()))
                {
                    Debug.Log("show time offer");
                    OfferButton.ShowStatic(offer);
                }
                else
                {
                    if (sOffer != null)
                    {
                        Debug.Log("show special offer");
                        OfferButton.ShowStatic(sOffer);
                    }
                }
            }
            else
            {
                if (price.MoneyType != MoneyType.InApp)
                {
                    // A chapter-locked car that is not yet unlocked opens the unlock UI. Otherwise
                    // CheckMoney decides whether the buy proceeds, either directly or after the
                    // confirmation popup.
                    if (!ProfileData.Instance.PlayerData.UnlockedCars[carData.NameId] && carData.ChapterLock > 0)
                    {
                        UnlockManager.ShowUnlockUI(UnlockManager.LockedContentType.car, readyToUnlock, currentPrice);
                    }
                    else if (GameManager.Instance.CheckMoney(price, true))
                    {
                        if (!price.IsConfirmPopupRequired())
                        {
                            onClick_yes();
                        }
                        else
                        {
                            // The yes button of PurchasePanel runs onClick_yes, and OnDisable here
                            // removes that subscription again.
                            PurchasePanel.Show(onClick_yes);
                        }
                    }
                }
                else
                {
                    onClick_yes();
                }
            }

		});
	}

    private void readyToUnlock()
    {
        // Marks the car as fully owned with RentType.FULL and 0, refreshes the store view, plays
        // clip 0 and saves with the server flag set.
        ProfileData.Instance.PlayerData.GetCarById(AutoStoreUIController.Instance.GetCurrentCarId()).UpdateRentData(RentType.FULL, 0);
        AutoStoreUIController.Instance.UpdateInfo();
        SoundSystem.Instance.AddClipAndPlay(0);
        AchivementsController.TriggerCarPurchase();
        JsonManager.Serialize(saveToServer: true);
    }

	private void OnPurchased(string productId)
	{
		removeInAppListeneres();
		// Hiding the bar runs OnDisable, which also clears the in-app and confirmation
		// subscriptions.
		gameObject.SetActive(false);
		ProcessOverlay.Hide();
	}

	private void OnPurchasedFailed(Product product, PurchaseFailureReason failureReason)
	{
		// On failure only the listeners and the overlay are cleared, and the bar stays visible.
		removeInAppListeneres();
		ProcessOverlay.Hide();
	}

	private void OnDisable()
	{
		removeInAppListeneres();
		PurchasePanel.onPurchased -= onClick_yes;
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

    public void AddListenersAuto(Price price5, Price price10, Price priceFull, int carId)
	{
		
		// Clearing first keeps repeated calls from stacking closures that hold earlier prices.
		For5Track.btn.onClick.RemoveAllListeners();
		For10Track.btn.onClick.RemoveAllListeners();
		Full.btn.onClick.RemoveAllListeners();
		Details.btn.onClick.RemoveAllListeners();
        Offer.btn.onClick.RemoveAllListeners();

        AddPrices(price5, price10, priceFull, carId);

        PriceAuto(price5, For5Track, "5");
        PriceAuto(price10, For10Track, "10");
        PriceAuto(priceFull, Full, "Auto");
		PriceAuto(priceFull, Details, "Auto");
        PriceAuto(priceFull, Offer, "Auto");
    }

	public void AddPrices(Price price5, Price price10, Price priceFull, int carId)
	{
        Debug.Log("Auto data: " + carId);
        string count5, count10, countFull;
        // The custom format groups digits in threes separated by spaces.
        count5 = string.Format("{0:### ### ###}", price5.PriceCount);
        count10 = string.Format("{0:### ### ###}", price10.PriceCount);
        countFull = string.Format("{0:### ### ###}", priceFull.PriceCount);

        For5Track.textPrice = count5;
        For10Track.textPrice = count10;
        Full.textPrice = countFull;

        For5Track.imageCoin = BuyManager.GetButtonPriceIcon(price5);
        For10Track.imageCoin = BuyManager.GetButtonPriceIcon(price10);
        Full.imageCoin = BuyManager.GetButtonPriceIcon(priceFull);

        var autoData = GameData.Instance.GameDataBase.GetCarById(carId);

        // The block type is 3 for a special-offer car, 4 when owned details cover a detail price,
        // 2 when they fall short, 1 for gold, silver or in-app prices, and 0 otherwise. The
        // SetActive calls below show the matching block.
        int type = 0;
        if (autoData.FromSpecialOffer != 0)
        {
            type = 3;
        }
        else if (priceFull.MoneyType == MoneyType.Detail)
        {
            var count = priceFull.PriceCount;
            var own = ProfileData.Instance.PlayerData.GetDetailByCar(priceFull.MoneySubIndex);
            // E.g. a price of 30 details with 12 owned gives type 2 and "12/30", while 30 owned
            // gives type 4.
            if (own >= count)
            {
                type = 4;
            }
            else
            {
                type = 2;
            }
            DetailsCountField.text = string.Format("{0}/{1}", own, count);
            DetailsCarImage.sprite = autoData.GetCarImage();
        }
        else if(priceFull.MoneyType == MoneyType.Gold || priceFull.MoneyType == MoneyType.InApp || priceFull.MoneyType == MoneyType.Silver)
        {
            type = 1;
        }


        Debug.Log("Buttons type: " + type);
        Full.btn.transform.parent.gameObject.SetActive(type == 1);

        DetailsHeader.SetActive(type == 2 || type == 4);
        DetailsNotEnough.SetActive(type == 2);
        DetailsPurchase.SetActive(type == 4);

        Offer.btn.transform.parent.gameObject.SetActive(type == 3);
        CareerBlock.SetActive(type == 5);

        if (priceFull.MoneyType == MoneyType.InApp)
        {
            // An in-app price shows the store's price string instead of a number, so the coin icon
            // is hidden.
            Full.textPrice = GameData.Instance.GameDataBase.GetGooglePlayProduct(priceFull.GetStoreProductID()).Price;
            Full.hideCoin();
        }
        else
        {
            Full.showCoin();
        }

        // Toggling off and on runs OnDisable and OnEnable on this object's components and leaves
        // the bar active. OnDisable drops any pending in-app or confirmation subscriptions.
        transform.gameObject.SetActive(false);
        transform.gameObject.SetActive(true);
    }

    public void onClick_findDetails()
    {
        if (UIPanelController.Instance != null)
        {
            var autoData = GameData.Instance.GameDataBase.GetCarById(AutoStoreUIController.Instance.GetCurrentCarId());
            // The back action runs before a route is chosen, and without car data only the back
            // action happens.
            UIPanelController.Instance.Back.onClick.Invoke();
            if (autoData != null)
            {
                if (autoData.IsTournament == 1)
                {
                    // For tournament cars, players below the league lock level go to the Changes
                    // button and the rest go to tournament selection. Other cars open the chests
                    // popup.
                    if (ProfileData.Instance.PlayerData.PlayerLevel < MapSelectionUI.leagueLevelLock)
                    {
                        UIPanelController.Instance.Changes.onClick.Invoke();
                    }
                    else
                    {
                        MapSelectionUI.ChooseTournament();
                        UIPanelController.Instance.ShowBack();
                    }
                }
                else
                {
                    ChestsPopup.Show();
                }
            }
        }
    }
}
