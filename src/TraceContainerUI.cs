/*
 * Drives one track tile on the map selection screen, showing whether the track is purchased, its
 * price or required level, and any cash reward bonus. A click on a purchased track, or on one
 * whose unlock level the player has reached, selects the map and records the last track and race
 * type in PlayerPrefs. Otherwise the unlock prompt opens; once it reports ready, the track is
 * added to the purchased traces, saved, and the tile redrawn. The tile is rebuilt on enable, on
 * Activate and after an unlock.
 */
using UnityEngine;
using UnityEngine.UI;

public class TraceContainerUI : MonoBehaviour
{
	public Image Image_money;
	public Text Text_traceName;
	public Text Text_button_price;
	public Text Text_button_name;
	public Text Text_reward;
	public int traceId;
	[SerializeField] private Image rewardImage;
	[SerializeField] private Image borderImage;
	[SerializeField] private Button purchaseButton;
	public Button playButton;
	[SerializeField] private Text status;
	[SerializeField] private GameObject lockObject;
	[SerializeField] private GameObject[] objectForDisableInTutor;
	[SerializeField] private GameObject[] objectsForSingleMode;
	[SerializeField] private CanvasGroup objectsForDisabling;
	
	public string TraceSceneName
	{
		get
		{
			// Every traceId, including 1 and 2, gives the same scene name.
			switch (traceId)
			{
				case 1:
				case 2:
					return "TrafficTest";
				default:
					return "TrafficTest";
			}
		}
	}

	private void Awake ()
	{
		disableFuelUI();
	}

	private void disableFuelUI()
	{
		// Both child paths must exist, since the found transforms are used without a null check.
		Transform Image_fuel = transform.Find("Container/ContainerForDisabledObjects/Image-fuel");
		Transform Text_fuel = transform.Find("Container/ContainerForDisabledObjects/Text-fuel");
		Image_fuel.gameObject.SetActive(false);
		Text_fuel.gameObject.SetActive(false);
	}

	public void onClick()
	{
		onClick_purchase();
	}

	private void RegistredLastTrace()
	{
		// The track id is always stored, but LastTraceType is written only for Endless or Time
		// with a listed mode; any other combination keeps the earlier value.
		PlayerPrefs.SetInt("LastTraceId", traceId);
		Debug.Log(RaceManager.Config.GameType);
		Debug.Log(RaceManager.Config.Mode);
		switch (RaceManager.Config.GameType)
		{
			case GameType.Endless:
				switch (RaceManager.Config.Mode)
				{
					case TrafficMode.OneDirection:
						PlayerPrefs.SetInt("LastTraceType", (int)EnumGame.Endless);
						break;
					case TrafficMode.TwoDirections:
						PlayerPrefs.SetInt("LastTraceType", (int)EnumGame.Endless_river);
						break;
				}
				break;
			case GameType.Time:
				switch (RaceManager.Config.Mode)
				{
					case TrafficMode.OneDirection:
						PlayerPrefs.SetInt("LastTraceType", (int)EnumGame.Time);
						break;
					case TrafficMode.TwoDirections:
						PlayerPrefs.SetInt("LastTraceType", (int)EnumGame.Time_river);
						break;
				}
				break;
		}

		// GetInt returns 0 when LastTraceType was never stored.
		Debug.Log("Register - " + PlayerPrefs.GetInt("LastTraceType"));
	}

	public void onClick_purchase()
	{
		Trace traceData = GameData.Instance.GameDataBase.GetTraceById(traceId);
		// Purchased tracks and tracks whose level is reached behave the same; unlockLevel 3 at
		// PlayerLevel 3 passes.
		if (ProfileData.Instance.PlayerData.purchasedTraces.Contains(traceId))
		{
			MapSelectionUI.ChooseMap(traceId, this);
			RegistredLastTrace();
		}
		else if (traceData.unlockLevel <= ProfileData.Instance.PlayerData.PlayerLevel)
		{
			MapSelectionUI.ChooseMap(traceId, this);
			RegistredLastTrace();
		}
		else
		{
			UnlockManager.ShowUnlockUI(UnlockManager.LockedContentType.track, onReadyToUnlock, traceData);
		}
	}

	private void onReadyToUnlock()
	{
		Trace traceData = GameData.Instance.GameDataBase.GetTraceById(traceId);
		// The check keeps the id from being added twice and the achievement from firing again;
		// saving and redrawing happen either way.
		if (ProfileData.Instance.PlayerData.purchasedTraces.Contains(traceData.Id) == false)
		{
			ProfileData.Instance.PlayerData.purchasedTraces.Add(traceData.Id);
			AchivementsController.TriggerTrackPurchase();
		}

		JsonManager.Serialize(true);

		updateUI();
	}

	private void OnEnable()
	{
		updateUI();
	}

	private void updateUI()
	{
		Trace traceData = GameData.Instance.GameDataBase.GetTraceById(traceId);
		if (ProfileData.Instance.PlayerData.purchasedTraces.Contains(traceId))
		{
			objectsForDisabling.alpha = 1f;
			lockObject.SetActive(false);
			// Purchased tiles get a blue border and no buy button; unpurchased tiles get a red
			// border below.
			borderImage.color = new Color(0f, 0.5411765f, 1f);
			purchaseButton.interactable = false;
			purchaseButton.gameObject.SetActive(false);
			status.enabled = false;
		}
		else
		{
			purchaseButton.interactable = true;
			purchaseButton.gameObject.SetActive(true);

			// The status shows either not purchased or the required level, shown as unlockLevel +
			// 1, so 4 reads as 5.
			if (traceData.unlockLevel <= ProfileData.Instance.PlayerData.PlayerLevel)
			{
				status.text = Localizator.Get("does_not_purchased");
			}
			else
			{
				status.text = string.Format(Localizator.Get("level_is_required"), traceData.unlockLevel + 1);
			}

			status.enabled = true;

			objectsForDisabling.alpha = 0.8f;
			lockObject.SetActive(true);
			borderImage.color = new Color(1f, 0f, 0.20784314f);
			
			Image_money.gameObject.SetActive(true);
			Image_money.sprite = BuyManager.GetPriceIcon(traceData);
			// Groups digits in threes with spaces, so 1500000 shows as 1 500 000.
			Text_button_price.text = string.Format("{0:### ### ###}", traceData.PriceCount);
			Text_button_name.text = Localizator.Get("buy");
		}
		Text_traceName.text = Localizator.Get(traceData.Name);

		// The bonus is (factor - 1) * 100 rounded, so 1.25 shows +25%; a factor of 1 or lower
		// hides both reward elements.
		if (traceData.cashRewardFactor > 1f)
		{
			int percentage = Mathf.RoundToInt((traceData.cashRewardFactor - 1f) * 100f);
			Text_reward.text = string.Format("+{0}%", percentage);
			Text_reward.enabled = true;
			rewardImage.enabled = true;
		}
		else
		{
			rewardImage.enabled = false;
			Text_reward.enabled = false;
		}
		
		// Forcing the canvas update first makes the rect height current before the width is
		// derived from it; a height of 300 gives a width of about 197.7.
		Canvas.ForceUpdateCanvases();
		GetComponent<LayoutElement>().preferredWidth = (transform as RectTransform).rect.height * 0.6590397f;
		// During a tutorial the listed objects are hidden on every redraw, and this code never
		// turns them back on.
		if (GameManager.Instance.IsActiveTutorial)
		{
			foreach (GameObject item in objectForDisableInTutor)
			{
				if (item != null)
				{
					item.SetActive(false);
				}
			}
		}
		
	}

	public void Activate()
	{
		// Public way to redraw the tile, with the same steps as on enable.
		updateUI();
	}
}
