/*
 * Fills the end-of-race results panel from a RaceResult and RaceRewards, and handles its premium
 * and rewarded-ad buttons. initialize must run first: it keeps the rewards that onWatchAdv later
 * reads, writes the text fields, dims the reward column that does not match the player's premium
 * state, and builds the analytics record. The ad button hands onWatchAdv to AdvController as a
 * callback, which credits the bonus and rewrites the totals. The analytics record and its flag are
 * static, so all instances share them, and OnDestroy sends the record.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalScoreController : MonoBehaviour {
	//race data
	[SerializeField]
	private Text premMoneyField;
	[SerializeField]
	private Text premExpField;
	[SerializeField]
	private Text moneyField;
	[SerializeField]
	private Text expField;
	[SerializeField]
	private Text scoreField;
	[SerializeField]
	private Text distanceField;
	[SerializeField]
	private Text overtakesField;
	[SerializeField]
	private Text timeSpeedField;
	[SerializeField]
	private Text timeOppositeField;
	[SerializeField]
	private Text moneyDistanceField;
	[SerializeField]
	private Text moneyOvertakesField;
	[SerializeField]
	private Text moneySpeedField;
	[SerializeField]
	private Text moneyOppositeField;
	[SerializeField]
	private Text advCashField;
	[SerializeField]
	private GameObject premiumButton;
	[SerializeField]
	private CanvasGroup btns;
	[SerializeField]
	private GameObject fuelLabel;


	[Header ("Prem content")]
	[SerializeField]
	private CanvasGroup premButton;
	[SerializeField]
	private CanvasGroup rewardContainer;
	[SerializeField]
	private CanvasGroup rewardContainerPrem;
	[SerializeField]
	private Button showAdvButton;
	[SerializeField]
	private Image[] moneyRewardsIcons;
	[SerializeField]
	private Sprite fuelIcon;
	[SerializeField]
	private Sprite moneyIcon;

	private RaceRewards rewards;

	/// <summary>
	/// Set by initialize and cleared once its analytics are sent, so each initialize sends once.
	/// </summary>
	private static bool isInitialized = false;

	/// <summary>
	/// Static like isInitialized; onWatchAdv marks the double reward on it before OnDestroy sends
	/// it.
	/// </summary>
	private static Analytics_Finish analyticsData;

	public void initialize (RaceResult result, RaceRewards rewards) {
		this.rewards = rewards;
		isInitialized = true;
		// Records the user-facing experience and money, which are the premium amounts when premium
		// is active, with the double-reward flag starting false.
		analyticsData = new Analytics_Finish (ProfileData.CurrentCar.Id, ProfileData.CurrentCar.Stars, RaceManager.Config.GameType.ToString (), (int)RaceManager.Config.Track,
			result.score, rewards.UserExp, rewards.UserMoney, ProfileData.Instance.PlayerData.PlayerLevel, false, (int)ScoreManager.RaceTime);
		//-init
		gameObject.SetActive (true);
		GameManager.Instance.CurrentCar.engineRunning = false;

		//--
		bool isPrem = ProfileData.Instance.PlayerData.IsPremiumActive (1);
		// Premium players see the purchase button dimmed and disabled and the base column dimmed;
		// other players see the reverse.
		premButton.alpha = isPrem ? 0.2f : 1f;
		premButton.GetComponent<Button> ().interactable = !isPrem;

		rewardContainer.alpha = isPrem ? 0.2f : 1;
		rewardContainerPrem.alpha = isPrem ? 1 : 0.2f;
		distanceField.text = ((int)result.distance).ToString();	
		scoreField.text = result.score.ToString();

		// UserMoney is zero in Survival, where RaceRewards fills only the fuel fields, so the same
		// labels show fuel there. A non-Survival race that earned no money also takes the else
		// branch, and its fuel fields are all zero.
		if (rewards.UserMoney > 0) {
			moneyDistanceField.text = rewards.moneyDistance.ToString ();
			moneyOppositeField.text = rewards.moneyOpposite.ToString ();
			moneyOvertakesField.text = rewards.moneyOvertakes.ToString ();
			moneySpeedField.text = rewards.moneySpeed.ToString ();
			moneyField.text = rewards.totalMoney.ToString ();
			premMoneyField.text = rewards.totalMoneyPrem.ToString ();
		} else {
			moneyDistanceField.text = rewards.fuelDistance.ToString ();
			moneyOppositeField.text = rewards.fuelOpposite.ToString ();
			moneyOvertakesField.text = rewards.fuelOvertakes.ToString ();
			moneySpeedField.text = rewards.fuelSpeed.ToString ();
			moneyField.text = rewards.totalFuel.ToString ();
			premMoneyField.text = rewards.totalFuelPrem.ToString ();
		}

		overtakesField.text = result.overtakes.ToString();
		timeOppositeField.text = ((int)result.timeOpposite).ToString();
		timeSpeedField.text = ((int)result.timeSpeed).ToString();

		expField.text = rewards.totalExp.ToString();
		premExpField.text = rewards.totalExpPrem.ToString();

		if (moneyRewardsIcons != null) {
			foreach (Image im in moneyRewardsIcons) {
				im.sprite = RaceManager.Config.GameType == GameType.Survival ? fuelIcon : moneyIcon;
			}
		}

		// The label shows the bonus onWatchAdv will pay: a floor of 25 fuel or 500 money, or x2
		// once the earned total reaches that floor.
		if (RaceManager.Config.GameType == GameType.Survival) {
			if (rewards.totalFuel >= 25) {
				advCashField.text = "x2";
			} else {
				advCashField.text = "25";
			}
		} else {
			if (rewards.totalMoney >= 500) {
				advCashField.text = "x2";
			} else {
				advCashField.text = "500";
			}
		}
	}

	public void onClick_doubleReward () {
		AdvController.ShowRewardedAd(onWatchAdv);
		// Disabled as soon as the ad is requested, so the bonus can be asked for once per results
		// screen.
		showAdvButton.interactable = false;
		showAdvButton.GetComponent<CanvasGroup> ().alpha = 0.3f;
	}

	public void onClick_premium () {
		int productGoogle = 201;
		GooglePlayProduct product = GameData.Instance.GameDataBase.GetGooglePlayProduct (productGoogle);
		// Buys only when the database returns the product and it has a store ID; otherwise the
		// click does nothing.
		if (product != null && !string.IsNullOrEmpty(product.GetStoreProductID())) {
			In_app_purchasing.Instance.BuyProduct (product.GetStoreProductID());
		}
	}

	/// <summary>
	/// The bonus is the larger of the earned total and the floor. Example: 320 money earns 500 and
	/// the label becomes 820, while 800 money earns 800 and the label shows 1600.
	/// </summary>
	private void onWatchAdv () {
		// reward money x2
		if (RaceManager.Config.GameType != GameType.Survival) {
			var advReward = 0;
			if (rewards.totalMoney >= 500) {
				advReward = rewards.totalMoney;
			} else {
				advReward = 500;
			}
			
			ProfileData.Instance.PlayerData.AddMoney (advReward, MoneyType.InGame, MoneySource.Unknown);
			
			moneyField.text = (advReward + rewards.totalMoney).ToString ();
			premMoneyField.text = (advReward + rewards.totalMoneyPrem).ToString ();
		} else {
			var advReward = 0;
			if (rewards.totalFuel >= 25) {
				advReward = rewards.totalFuel;
			} else {
				advReward = 25;
			}
			
			ProfileData.Instance.PlayerData.AddMoney (advReward, MoneyType.ContractFuel, MoneySource.Unknown);
			
			moneyField.text = (advReward + rewards.totalFuel).ToString ();
			premMoneyField.text = (advReward + rewards.totalFuelPrem).ToString ();
		}
		analyticsData.doubleRewardIsTaken = true;
	}

	private void OnDestroy () {
		// Clearing the flag after sending stops a second destroyed instance from sending the same
		// record again.
		if (isInitialized) {
			AnalyticsManager.Send (analyticsData);
			isInitialized = false;
		}
	}

	/// <summary>
	/// Restyles the panel the way initialize does for premium players; the reward texts stay
	/// unchanged.
	/// </summary>
	public void switchToPrem(){
		premButton.alpha = 0.2f;
		premButton.GetComponent<Button> ().interactable = false;
		rewardContainer.alpha = 0.2f;
		rewardContainerPrem.alpha = 1;
	}
}
