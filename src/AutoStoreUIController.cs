/*
 * Runs a car-shop carousel: on enable it builds one ItemPanel per car from the game database,
 * reorders them so unlocked-but-unbought cars come first, then owned cars, then the rest, and
 * selects the player's current car. Changing the selection goes through UpdateInfo, which spawns
 * the chosen car via GameManager, rebuilds its panel, fills the stats bar and the rent/price bar,
 * and restyles every panel. On disable the shown car becomes the current car if it is rented or
 * owned and not on contract; otherwise the previous current car is spawned again, and all panels
 * are destroyed. A PlayerPrefs-backed list of car NameIds records which cars have already shown
 * their "new" marker.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QuestSystem;
using UI;
using UI.Interfaces;
using UnityEngine;
using UnityEngine.UI;

public class AutoStoreUIController : MonoBehaviour, IStatsUpdate
{
	/// <summary>
	/// Assigned in Awake, so it points at the most recently awoken instance.
	/// </summary>
	public static AutoStoreUIController Instance;
    public GameObject PrefabItem;
    public RentBar PanelPricesAndRent;
	public ScrollRect ScrollView;
	public StatsBar PanelStatistic;
	/// <summary>
	/// Rebuilt in OnEnable and set to null in OnDisable, so it and every member that indexes it are
	/// only valid while the component is enabled.
	/// </summary>
	public ItemPanel[] ItemCars;
	/// <summary>
	/// Index into ItemCars of the selected panel; onClickNext and onClickPrev wrap it around both
	/// ends.
	/// </summary>
	private int _currentIndex;
	/// <summary>
	/// Every get deserializes a new list from PlayerPrefs (an empty list when the key is missing),
	/// so changes to the returned list are kept only if the list is assigned back, as
	/// PanelConstructor does.
	/// </summary>
	private static List<string> newMarkerShownForCars
	{
		get { return JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString("nextCheckChapterLock", "[]")); }
		set { PlayerPrefs.SetString("nextCheckChapterLock", JsonConvert.SerializeObject(value)); }
	}

	/// <summary>
	/// Throws while the component is disabled, because ItemCars is null then.
	/// </summary>
	public int GetCurrentCarId()
    {
        return ItemCars[_currentIndex].ItemId;
    }

    private int ItemCount
    {
        get { return GameData.Instance.GameDataBase.AutomobileNumber(); }
    }
	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		_currentIndex = 0;
        ItemCars = new ItemPanel[ItemCount];
        
		PanelPricesAndRent.transform.SetParent(transform);
		PanelPricesAndRent.gameObject.SetActive(true);

		PanelStatistic.Panel = gameObject;
        // Copied so the reordering below leaves the database's sorted list untouched; the loop
        // after it reads the first ItemCount entries, so this list must hold at least that many
        // cars.
        List<Automobile> reorderCars = new List<Automobile>(GameData.Instance.GameDataBase.SortedAutomobiles);

        // During an active tutorial the database order is kept as is.
        if (!QuestManager.Instance.IsActiveTutorial)
        {
            List<int> idMoved = new List<int>();
            int cntUnlocked = 0;
            // The walk runs from the end; after a move, i++ cancels the loop's i-- so the same
            // slot is read again, since it now holds the car that was just before the moved one.
            // Each car moves at most once, so the walk ends. Example: [X locked, P purchased, U
            // unlocked] gives U moved to the front, [U,X,P], cntUnlocked 1; then P inserted at
            // index 1, [U,P,X]. Cars inside each group keep their original order.
            for (int i = reorderCars.Count - 1; i >= 0; i--)
            {
                bool isPurchased = ProfileData.Instance.PlayerData.GetCarById(reorderCars[i].Id).IsPurchased;
                bool isUnlocked = ProfileData.Instance.PlayerData.UnlockedCars[reorderCars[i].NameId];

                // idMoved keeps a moved car from being moved again when the walk reaches its new
                // slot.
                if (isUnlocked && (!isPurchased && !idMoved.Contains(reorderCars[i].Id)))
                {
                    Automobile moved = reorderCars[i];
                    reorderCars.RemoveAt(i);
                    reorderCars.Insert(0, moved);
                    idMoved.Add(moved.Id);
                    i++;
                    cntUnlocked++;
                }
                else if (isPurchased && !idMoved.Contains(reorderCars[i].Id))
                {
                    Automobile moved = reorderCars[i];
                    reorderCars.RemoveAt(i);
                    // Inserting at cntUnlocked places owned cars just after the
                    // unlocked-but-unbought block already at the front.
                    reorderCars.Insert(cntUnlocked, moved);
                    idMoved.Add(moved.Id);
                    i++;
                }
            }
        }

		for (int i = 0; i < ItemCount; i++)
		{
            Automobile autoData = reorderCars[i];
            // PanelConstructor runs while _currentIndex is still 0 or an earlier match, so the
            // backgrounds it sets here are provisional; InspectorAutoUi, called through
            // UpdateInfo, sets them again for every panel.
            ItemCars[i] = PanelConstructor(Instantiate(PrefabItem).GetComponent<ItemPanel>(), autoData.Id, i);
			ItemCars[i].transform.SetParent(ScrollView.content);
			ItemCars[i].transform.localScale = Vector3.one;
            // If the current car is not in the list, the selection stays on the first panel.
            if (autoData.Id == ProfileData.Instance.PlayerData.IdCurrentCar)
                _currentIndex = i;
        }
        UpdateInfo();
	}

	private void OnDisable()
	{
        int carId = ItemCars[_currentIndex].ItemId;

        Debug.Log(ProfileData.Instance.PlayerData.GetCarById(carId).IsContract + " На контракте");
        // Only a rented or owned car that is not on contract is kept as the new current car.
        if (ProfileData.Instance.PlayerData.GetCarById(carId).RentType != RentType.NONE && ProfileData.Instance.PlayerData.GetCarById(carId).IsContract == false)
        {
            Debug.Log("Тадам");
            ProfileData.Instance.PlayerData.SetCurrentCarID(carId);
        }
        else
        {
            Debug.Log(ProfileData.Instance.PlayerData.IdCurrentCar + " CarID");
            // Moves the selection back to the profile's current car before SwitchCar respawns it;
            // if no panel matches, the index is left where it was.
            for (int i = 0; i < ItemCars.Length; i++)
            {
                if (ItemCars[i].ItemId == ProfileData.Instance.PlayerData.IdCurrentCar)
                {
                    _currentIndex = i;
                    break;
                }
            }
            SwitchCar();
        }

		for (int i = 0; i < ItemCount; i++)
		{
			foreach (var item in ItemCars)
			{
				Destroy(item.gameObject);
			}
		}
		// Nulling the array makes any later index into ItemCars fail until OnEnable rebuilds it.
		ItemCars = null;
	}

	public void onClick_goToCareer()
	{
		UIPanelController.Instance.Back.onClick.Invoke();
		UIPanelController.Instance.GoToCampain();
	}

	/// <summary>
	/// Example with 5 panels: index 4 becomes 5, which wraps to 0.
	/// </summary>
	public void onClickNext()
	{
		_currentIndex++;
		if (_currentIndex >= ItemCars.Length)
			_currentIndex = 0;

		UpdateInfo();
	}

	/// <summary>
	/// Example with 5 panels: index 0 becomes -1, which wraps to 4.
	/// </summary>
	public void onClickPrev()
	{
		_currentIndex--;
		if (_currentIndex < 0)
			_currentIndex = ItemCars.Length - 1;

		UpdateInfo();
	}

	/// <summary>
	/// SwitchCar runs before AcceptAction because AcceptAction reads its speed, acceleration and
	/// clutch values from GameManager's CurrentCar; InspectorAutoUi runs last so it overrides the
	/// per-panel state set by PanelConstructor.
	/// </summary>
	public void UpdateInfo()
	{
		var carId = ItemCars[_currentIndex].ItemId;
		SwitchCar();
		PanelConstructor(ItemCars[_currentIndex], carId, _currentIndex);
		AcceptAction(carId);
		AddPrices(carId);
		InspectorAutoUi();
	}

	/// <summary>
	/// Restyles all panels from profile data: owned cars and the selected one get the active
	/// background, the selected one is scaled to 1.05 and is the only one with a usable purchase
	/// button, and the price text and money icon follow the rent state and lock reason.
	/// </summary>
	private void InspectorAutoUi()
	{
		for (int i = 0; i < ItemCount; i++)
		{
			CarData carData = ProfileData.Instance.PlayerData.GetCarById(ItemCars[i].ItemId);

			Automobile automobile = GameData.Instance.GameDataBase.GetCarById(ItemCars[i].ItemId);
			ItemCars[i].activeBackground.SetActive(i == _currentIndex || carData.IsPurchased);
			ItemCars[i].unactiveBackground.SetActive(i != _currentIndex && !carData.IsPurchased);

			// Owned cars on contract are tinted red, other owned cars blue, and unowned cars
			// white.
			Color newColor = new Color();
			if (carData.IsPurchased)
			{
				if (carData.IsContract)
				{
					newColor = Color.red;
				}
				else
				{
					newColor = new Color(0f,143 / 255f,1f);
				}
			}
			else
			{
				newColor = Color.white;
			}

			ItemCars[i].activeBackground.GetComponent<Image>().color = newColor;

			ItemCars[i].transform.localScale = i == _currentIndex ? new Vector3(1.05f, 1.05f, 1.05f) : Vector3.one;

			ItemCars[i].Purchase.interactable = (i == _currentIndex);
			ItemCars[i].MoneyIcon.gameObject.SetActive(false);
			switch (carData.RentType)
			{
			case RentType.FULL:
				if (carData.IsContract)
				{
					ItemCars[i].Price.text = Localizator.Get("contract_car_in_progress");
				}
				else
				{
					ItemCars[i].Price.text = Localizator.Get("car_is_purchased");
				}

				ItemCars[i].StarsPanel.SetActive(true);

				break;
			case RentType.RENT:
				ItemCars[i].Price.text = string.Format(Localizator.Get("rent_current"), carData.MaxIndexRent - carData.CurrentIndexRent);
				ItemCars[i].StarsPanel.SetActive(true);
				break;
			case RentType.NONE:
				if (ProfileData.Instance.PlayerData.UnlockedCars[carData.Id] == false)
				{
                    // A chapter lock takes precedence over a daily lock when both are set.
                    if (automobile.ChapterLock > 0)
                    {
                        ItemCars[i].Price.text = string.Format(Localizator.Get("is_chapter_required"), automobile.ChapterLock);
                    }
                    else if (automobile.IsDailyLock > 0)
                    {
                        ItemCars[i].Price.text = Localizator.Get("is_daily_required");
                    }
                    else
                    {
                        ItemCars[i].Price.text = string.Empty;
                    }
                    
                    ItemCars[i].StarsPanel.SetActive(false);
				}
				else
				{
                    if (automobile.FromSpecialOffer != 0)
                    {
                        ItemCars[i].Price.text = Localizator.Get("winter_pack");
                    }
                    else if (automobile.MoneyType == MoneyType.InApp)
                    {
                        ItemCars[i].Price.text = GameData.Instance.GameDataBase.GetGooglePlayProduct(automobile.GetStoreProductID()).Price;
                    }
                    else if (automobile.MoneyType == MoneyType.Detail)
                    {
                        // Shows owned details over the required count, e.g. 3 owned of 10 needed
                        // reads "3 / 10".
                        ItemCars[i].Price.text = string.Format("{1} / {0}", automobile.PriceCount, ProfileData.Instance.PlayerData.GetDetailByCar(automobile.Id));
                    }
                    else
                    {
                        ItemCars[i].Price.text = automobile.PriceCount.ToString();
                    }

                    ItemCars[i].ItemIcon.color = Color.white;

                    if (automobile.FromSpecialOffer == 0)
                    {
                        ItemCars[i].MoneyIcon.sprite = BuyManager.GetButtonPriceIcon(automobile);
                    }
                    else
                    {
                        ItemCars[i].MoneyIcon.sprite = null;
                    }

                    // The money icon is hidden whenever no sprite was found, including all
                    // special-offer cars.
                    ItemCars[i].MoneyIcon.gameObject.SetActive(ItemCars[i].MoneyIcon.sprite != null);

					ItemCars[i].StarsPanel.SetActive(true);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Loads the selected car's prefab from GameManager, stamps the car id on both the loaded car
	/// and the spawn prefab, and respawns it at the scene's Spawn object when one exists.
	/// </summary>
	private void SwitchCar()
	{
		var carId = ItemCars[_currentIndex].ItemId;

		var automobile = GameData.Instance.GameDataBase.GetCarById(carId);
		var spawn = FindObjectOfType(typeof(Spawn)) as Spawn;
		var currentCar = Singleton<GameManager>.Instance.LoadedCar(automobile.NameId, automobile.Id);
        Debug.Log("SwitchCar " + automobile.NameId);
        Debug.Log("SwitchCar " + carId);
        currentCar.GetComponent<Car>().CarId = carId;
		Singleton<GameManager>.Instance.CurrentSpawnCarPrefab = Singleton<GameManager>.Instance.LoadedCar(automobile.NameId, automobile.Id);
		Singleton<GameManager>.Instance.CurrentSpawnCarPrefab.GetComponent<Car>().CarId = carId;
        if (spawn != null)
            spawn.SpawnCurrentCar(currentCar, carId);

        Singleton<GameManager>.Instance.CurrentCar.SetCurrentColor();
    }

	/// <summary>
	/// Called once per panel when building the list and again for the selected panel on each
	/// UpdateInfo, so it must handle being run more than once on the same panel.
	/// </summary>
	public ItemPanel PanelConstructor(ItemPanel item, int carId, int index)
	{
		CarData carData = ProfileData.Instance.PlayerData.GetCarById(carId);

		Automobile automobile = GameData.Instance.GameDataBase.GetCarById(carId);

		var iconCar = Resources.Load<Sprite>("Cars/Icons/" + automobile.NameId);

		item.ItemId = carId;
		item.activeBackground.SetActive(index == _currentIndex);
		item.unactiveBackground.SetActive(index != _currentIndex);

		item.Purchase.interactable = (index == _currentIndex);
        switch (carData.RentType)
        {
            case RentType.RENT:
                item.Price.text = string.Format(Localizator.Get("races_left"), carData.MaxIndexRent - carData.CurrentIndexRent);
                break;
            case RentType.FULL:
            
            break;
        }
		// Old listeners are removed first so repeated calls on the same panel do not stack click
		// handlers.
		item.Panel.onClick.RemoveAllListeners();
		// A car counts as locked only if it is not unlocked and is neither rented nor owned;
		// locked icons are dimmed to dark grey at 0.7 alpha and show the lock image.
		if (ProfileData.Instance.PlayerData.UnlockedCars[ProfileData.Instance.PlayerData.GetCarById(carId).Id] == false && ProfileData.Instance.PlayerData.GetCarById(carId).RentType == RentType.NONE)
		{
            if (automobile.ChapterLock > 0)
            {
                item.Price.text = string.Format(Localizator.Get("is_chapter_required"), automobile.ChapterLock);
            }
            else if (automobile.IsDailyLock > 0)
            {
                item.Price.text = Localizator.Get("is_daily_required");
            }
            else
            {
                item.Price.text = string.Empty;
            }
            
			var iconColor = item.ItemIcon.color;
			iconColor.a = 0.7f;
			iconColor.r = 0.2f;
			iconColor.g = 0.2f;
			iconColor.b = 0.2f;
			item.ItemIcon.color = iconColor;
			item.LockImage.gameObject.SetActive(true);
		}
		else
		{
			var iconColor = item.ItemIcon.color;
			iconColor.a = iconColor.r = iconColor.g = iconColor.b = 1.0f;
			item.ItemIcon.color = iconColor;
			item.LockImage.gameObject.SetActive(false);
		}

		// After the marker is shown, the car's NameId is saved, so later checks for this car
		// return false and later openings do not show the marker again; the marker already set
		// active on this panel is not switched off here.
		if(CheckNewMarkerForCar(carId))
        {
			item.markerNew.SetActive(true);

			var newShown = newMarkerShownForCars;
			newShown.Add(automobile.NameId);
			newMarkerShownForCars = newShown;

		}

		// The lambda captures this panel's list index, so a click selects it and refreshes the
		// whole view.
		item.Panel.onClick.AddListener(() =>
		{
			_currentIndex = index;
			AudioController.ClickSound(SoundType.CLICK);
			UpdateInfo();
		});

		item.Purchase.targetGraphic.raycastTarget = false;
        if (iconCar != null)
		{
			item.ItemIcon.texture = iconCar.texture;
		}
		item.Stars.text = string.Format("{0:0.00}", ProfileData.Instance.PlayerData.GetCarById(carId).Stars);

		return item;
	}

	void onClick_Panel()
	{
	}

	/// <summary>
	/// The rent/price panel gets listeners and is shown only for cars that are not owned and not
	/// daily-locked; otherwise it is hidden.
	/// </summary>
	public void AddPrices(int carId)
	{
        var automobile = GameData.Instance.GameDataBase.GetCarById(carId);
		CarData carData = ProfileData.Instance.PlayerData.GetCarById(carId);
		bool isDailyLock = automobile.IsDailyLock > 0;

        if(!carData.IsPurchased && !isDailyLock)
		    PanelPricesAndRent.AddListenersAuto(automobile.For5Tracks, automobile.For10Tracks, automobile, automobile.Id);
		
		Debug.Log("Unlocked");
		Debug.Log(carData.RentType);
		PanelPricesAndRent.gameObject.SetActive(!carData.IsPurchased && !isDailyLock);


	}

	/// <summary>
	/// Fills the stats bar for the given car: a status text with a numeric code chosen by rent
	/// state and lock reason, the stars panel, and the car parameters taken from GameManager's
	/// CurrentCar.
	/// </summary>
	public void AcceptAction(int carId)
	{
		CarData carData = ProfileData.Instance.PlayerData.GetCarById(carId);
		Automobile automobile = GameData.Instance.GameDataBase.GetCarById(carId);
		Debug.Log(carData.RentType + " RentType");
		switch (carData.RentType)
		{
		case RentType.FULL:
			PanelStatistic.StarsText.text = string.Format("{0:0.00}", ProfileData.Instance.PlayerData.GetCarById(carId).Stars);
			if (carData.IsContract)
			{
				PanelStatistic.SetStatus(Localizator.Get("contract_car_in_progress"), 3);
			}
			else
			{
				PanelStatistic.SetStatus(Localizator.Get("car_is_purchased"), 2);
			}
			PanelStatistic.StarsPanel.SetActive(true);
			break;
		case RentType.RENT:
			PanelStatistic.SetStatus(string.Format(Localizator.Get("rent_current"), carData.MaxIndexRent - carData.CurrentIndexRent),1);
			PanelStatistic.StarsPanel.SetActive(true);
			break;
		case RentType.NONE:
		default:
			if (ProfileData.Instance.PlayerData.UnlockedCars[carData.Id] == false)
			{
                if (automobile.ChapterLock > 0)
                {
                    PanelStatistic.SetStatus(string.Format(Localizator.Get("is_chapter_required_stat"), automobile.ChapterLock), 3);
                }
                else if (automobile.IsDailyLock > 0)
                {
                    PanelStatistic.SetStatus(Localizator.Get("is_daily_required_stat"), 3);
                }
				else
				{
					PanelStatistic.SetStatus(string.Empty, 3);
				}

				PanelStatistic.StarsPanel.SetActive(false);
			}
			else
			{
                PanelStatistic.SetStatus(string.Empty, 0);
                PanelStatistic.StarsPanel.SetActive(false);
			}
			break;
		}

		PanelStatistic.AccelerationValue.text = string.Format("{0}", PanelStatistic.ShowCarParams(StatsBar.TypeCarParams.ACCELERATION, Singleton<GameManager>.Instance.CurrentCar.Acceleration));
		PanelStatistic.MaxSpeedValue.text = string.Format("{0}", PanelStatistic.ShowCarParams(StatsBar.TypeCarParams.MAXSPEED, Singleton<GameManager>.Instance.CurrentCar.MaxSpeed));
		PanelStatistic.ClutchValue.text = string.Format("{0}", PanelStatistic.ShowCarParams(StatsBar.TypeCarParams.CLUTCH, Singleton<GameManager>.Instance.CurrentCar.Clutch));
		// Stars are written here for every rent state, not only in the FULL case above.
		PanelStatistic.StarsText.text = string.Format("{0:0.00}", ProfileData.Instance.PlayerData.GetCarById(carId).Stars);
	}
	/// <summary>
	/// Rebuilds panel styling when the app regains focus, so prices and states reflect any changes
	/// made while it was away.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if (focus)
			InspectorAutoUi();
	}
	/// <summary>
	/// Returns true at the first fixed car that still needs its "new" marker.
	/// </summary>
	public static bool CheckForNewCars()
	{
		foreach (var car in ProfileData.Instance.PlayerData.CarsFixed)
		{
			if (CheckNewMarkerForCar(car.Value.carId))
				return true;
		}

		return false;
	}

	/// <summary>
	/// True only for a car that is unlocked, neither rented nor owned, has a chapter lock above
	/// zero, and whose NameId is not yet in the saved list.
	/// </summary>
	public static bool CheckNewMarkerForCar(int carId)
	{
		var automobile = GameData.Instance.GameDataBase.GetCarById(carId);
		return ProfileData.Instance.PlayerData.UnlockedCars[ProfileData.Instance.PlayerData.GetCarById(carId).Id]
				&& ProfileData.Instance.PlayerData.GetCarById(carId).RentType == RentType.NONE && automobile.ChapterLock > 0
				&& !newMarkerShownForCars.Contains(automobile.NameId);
	}
}
