/*
 * Turns the race statistics into rewards and applies them when the results screen opens. OnEnable
 * collects the stats from ScoreManager and InGameBonusesManager into a RaceResult and has
 * RaceRewards compute money or fuel plus experience. It passes both to FinalScoreController for
 * display, then credits the player. It also updates rent and the restart buttons, posts the score
 * to the leaderboard and best-score record, and listens for a premium purchase, which grants the
 * premium top-up through ActivatePremReward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Raw race statistics; distance and the two bonus times are floats that the display truncates to
/// whole numbers.
/// </summary>
public struct RaceResult {
	public int score;
	public float distance;
	public int overtakes;
	public float timeSpeed;
	public float timeOpposite;
	public int checkPoints;

	public RaceResult(int score, float distance, int overtakes, float timeSpeed, float timeOpposite, int checkPoints) {
		this.score = score;
		this.distance = distance;
		this.overtakes = overtakes;
		this.timeSpeed = timeSpeed;
		this.timeOpposite = timeOpposite;
		this.checkPoints = checkPoints;
	}
}

/// <summary>
/// Survival races fill only the fuel fields and other races only the money fields, so the unused
/// set stays zero. The User fields hold either the base or the premium totals, whichever the player
/// receives.
/// </summary>
public struct RaceRewards {
	public int moneyDistance;
	public int moneyOvertakes;
	public int moneySpeed;
	public int moneyOpposite;
	public int totalMoney;
	public int totalMoneyPrem;
	public int fuelDistance;
	public int fuelOvertakes;
	public int fuelSpeed;
	public int fuelOpposite;
	public int totalFuel;
	public int totalFuelPrem;
	public int totalExp;
	public int totalExpPrem;

	public int UserMoney;
	public int UserFuel;
	public int UserExp;


	/// <summary>
	/// Each stat is scaled by the track's cash factor and rounded up on its own. Example with
	/// factor 1: distance 2000 gives 150, 5 overtakes give 50, 12.3 speed seconds give ceil(61.5) =
	/// 62, and 4 opposite seconds give 32, for a total of 294. In Survival the extra 0.05 factor
	/// makes the distance give ceil(7.5) = 8.
	/// </summary>
	public RaceRewards (RaceResult results) {
		Trace trace = GameData.Instance.GameDataBase.GetTraceByType (RaceManager.Config.Track);
		float trackModif = trace.cashRewardFactor;
		float xpModif = GameData.Instance.GameDataBase.PremiumExpFactor;
		float moneyModif = GameData.Instance.GameDataBase.PremiumSilverFactor;

		moneyDistance = 0;
		moneyOpposite = 0;
		moneyOvertakes = 0;
		moneySpeed = 0;
		totalMoney = 0;
		totalMoneyPrem = 0;
		fuelDistance = 0;
		fuelOpposite = 0;
		fuelOvertakes = 0;
		fuelSpeed = 0;
		totalFuel = 0;
		totalFuelPrem = 0;

		if (RaceManager.Config.GameType == GameType.Survival) {
			float STparam1 = 0.05f;
			fuelDistance = Mathf.CeilToInt (results.distance * 0.075f * trackModif * STparam1);
			fuelOvertakes = Mathf.CeilToInt (results.overtakes * 10 * trackModif * STparam1);
			fuelSpeed = Mathf.CeilToInt (results.timeSpeed * 5 * trackModif * STparam1);
			fuelOpposite = Mathf.CeilToInt (results.timeOpposite * 8 * trackModif * STparam1);
			totalFuel = fuelDistance + fuelOvertakes + fuelSpeed + fuelOpposite;
			totalFuelPrem = Mathf.CeilToInt (totalFuel * moneyModif);
		} else {
			moneyDistance = Mathf.CeilToInt (results.distance * 0.075f * trackModif);
			moneyOvertakes = Mathf.CeilToInt (results.overtakes * 10 * trackModif);
			moneySpeed = Mathf.CeilToInt (results.timeSpeed * 5 * trackModif);
			moneyOpposite = Mathf.CeilToInt (results.timeOpposite * 8 * trackModif);
			totalMoney = moneyDistance + moneyOpposite + moneyOvertakes + moneySpeed;
			totalMoneyPrem = Mathf.CeilToInt (totalMoney * moneyModif);
		}

		// Experience uses the money-style terms in every mode, and the 0.2 factor multiplies only
		// the distance term: with the numbers above, ceil(30 + 32 + 50 + 62) = 174.
		totalExp = Mathf.CeilToInt(0.2f * Mathf.CeilToInt(results.distance * 0.075f * trackModif) + Mathf.CeilToInt(results.timeOpposite * 8 * trackModif) + Mathf.CeilToInt(results.overtakes * 10 * trackModif) + Mathf.CeilToInt(results.timeSpeed * 5 * trackModif));
		totalExpPrem = Mathf.CeilToInt (totalExp * xpModif);

		bool hasPrem = ProfileData.Instance.PlayerData.IsPremiumActive (1);
		UserMoney = hasPrem ? totalMoneyPrem : totalMoney;
		UserFuel = hasPrem ? totalFuelPrem : totalFuel;
		UserExp = hasPrem ? totalExpPrem : totalExp;
	}
}


public class Finish_UI : MonoBehaviour {
	private static Finish_UI Instance;
	[SerializeField]
	private FinalScoreController finalScoreController;

	public Button[] ToRestart;

	private Dictionary<string, int> ScoreCountable;
	private RaceRewards raceRewards;

	private void OnEnable () {
		// The static ActivatePremReward uses this to reach the current rewards.
		Instance = this;
		// Hides the restart buttons when rent or fuel has run out.
		updateRent ();
		writeMyResultToLeaderboard ();

		//save best score for player
		if (ProfileData.Instance != null)
			ProfileData.Instance.PlayerData.SetBestScore (RaceManager.Config.GameType, RaceManager.Config.Mode, ScoreManager.Score);
		
		var races = new RaceResult(ScoreManager.Score, ScoreManager.DistanceTraveled, InGameBonusesManager.TotalOvertakes, ScoreManager.SpeedBonusTime, ScoreManager.OppositeBonusTime, ScoreManager.CurrentCheckpointIndex);
		raceRewards = new RaceRewards (races);

		// The rating prompt opens only for money rewards above 500; Survival never qualifies,
		// since its UserMoney is zero.
		if (raceRewards.UserMoney > 500) {
			// assessment
			base.StartCoroutine(AssessmentPanel.ShowRate());
		}
			
		// The display is filled before AddRewards credits the player, and CheckLevelReward runs
		// after the experience has been added.
		finalScoreController.initialize (races, raceRewards);
		AddRewards();
		FinishUICreator.CheckLevelReward ();

		StartCoroutine (AudioController.VolumeFader ("finish", AudioController.allSoundAudioSources, AudioController.SoundVolume));
		StartCoroutine (AudioController.VolumeFader ("finish", AudioController.allMusicAudioSources, AudioController.MusicVolume));
		// Paired with the unsubscribe in OnDisable, so the handler does not stay attached once the
		// screen is disabled.
		PremiumController.OnPurchase += OnPurchasePremium;
	}

	private void OnDisable () {
		PremiumController.OnPurchase -= OnPurchasePremium;
	}
		
	private void writeMyResultToLeaderboard () {
		FirebaseController.SaveScoreToLeaderboard (
			(int)RaceManager.Config.Mode, 
			(int)RaceManager.Config.GameType, 
			new LeaderboardScoreData (
				string.Empty, 
				ScoreManager.Score, 
				GameManager.Instance.CurrentCar.CarId, 
				GameManager.Instance.CurrentCar.Stars
			)
		);
	}

	/// <summary>
	/// OnFinishTrack runs before the checks. A button is hidden if the current rental is no longer
	/// enabled, which also resets the current car to the database's first car, or if the fuel count
	/// is zero or less.
	/// </summary>
	private void updateRent () {
		if (ProfileData.Instance != null) {		
			ProfileData.Instance.OnFinishTrack ();
			foreach (Button button in ToRestart) {
				if (button != null) {
					//if out of rent
					if (!ProfileData.Instance.GetCurrentRentData ().IsEnabled) {
						button.gameObject.SetActive (false);
						GameManager.Instance.SetInitCar (GameData.Instance.GameDataBase.FirstCarId);
					}


					//if out of fuel
					if (ProfileData.Instance.PlayerData.FuelCount <= 0) {
						button.gameObject.SetActive (false);
					}
				}
			}

		}
	}

	private void OnPurchasePremium () {
		ActivatePremReward ();
	}

	/// <summary>
	/// Credits the amounts the player receives: money when any was earned, otherwise the fuel
	/// total, which is zero outside Survival.
	/// </summary>
	private void AddRewards(){
		ProfileData.Instance.PlayerData.AddExp (raceRewards.UserExp);
		if (raceRewards.UserMoney > 0) {
			ProfileData.Instance.PlayerData.AddMoney (raceRewards.UserMoney, MoneyType.InGame, MoneySource.Race);
		} else {
			ProfileData.Instance.PlayerData.AddMoney (raceRewards.UserFuel, MoneyType.ContractFuel, MoneySource.Race);
		}
	}

	/// <summary>
	/// Adds only the difference between premium and base totals on top of what AddRewards already
	/// credited. In Survival both money totals are zero, so only experience is topped up. Does
	/// nothing if no results screen has been enabled.
	/// </summary>
	public static void ActivatePremReward () {
		if (Instance != null) {
			int additionalExp = Instance.raceRewards.totalExpPrem - Instance.raceRewards.totalExp;
			int additionalMoney = Instance.raceRewards.totalMoneyPrem - Instance.raceRewards.totalMoney;

			ProfileData.Instance.PlayerData.AddExp (additionalExp);
			ProfileData.Instance.PlayerData.AddMoney (additionalMoney, MoneyType.InGame, MoneySource.Race);

			// some ui update if needed
			if(Instance.finalScoreController != null)
				Instance.finalScoreController.switchToPrem();
		}
	}

	public void onClick_Garage () {
		Loader.Instance.LoadGarage ();
		Loader.Instance.SetMenuType ();
	}

	public void onClick_Upgrades () {
		Loader.Instance.LoadGarage (GarageStartState.Upgrade);
		Loader.Instance.SetMenuType ();
	}

	public void onClick_Restart () {
		Loader.Instance.RestartScene ();
	}
}
