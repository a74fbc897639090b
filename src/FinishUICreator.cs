/*
 * Fades the finish screen's full-screen background and spawns the results UI that matches the race
 * type. Awake stores the component in a static Instance, which the static FinishShow and
 * CheckLevelReward methods use. Start fades the background out when the scene begins. FinishShow
 * fades it back in, then instantiates the campaign, tournament or single-race prefab under it, and
 * uploads a track record for non-campaign Survival races.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FinishUICreator : MonoBehaviour {
	private static FinishUICreator Instance;
	[SerializeField]
	private GameObject finishPrefabSingleMode;
	[SerializeField]
	private GameObject finishPrefabTournamentMode;
	[SerializeField]
	private GameObject finishPrefabCampain;
	[SerializeField]
	private Image finishBackground;
	[SerializeField]
	private InGameBank inGameBankPrefab;
	[SerializeField]
	private LevelRewardsChecker levelRewardPrefab;

	private void Awake () {
		Instance = this;
	}

	private void Start () {
		Instantiate (inGameBankPrefab);
		StartCoroutine (startBackGroundHide ());
	}

	/// <summary>
	/// Holds full opacity for half a second, then lowers alpha by 2 per second, so the fade takes
	/// about half a second before the image is hidden.
	/// </summary>
	private IEnumerator startBackGroundHide () {
		var alpha = finishBackground.color;
		finishBackground.gameObject.SetActive (true);
		alpha.a = 1;
		finishBackground.color = alpha;
		yield return new WaitForSeconds (.5f);
		while (finishBackground.color.a > 0) {
			alpha.a -= Time.deltaTime * 2;
			finishBackground.color = alpha;
			yield return null;
		}
		
		finishBackground.gameObject.SetActive (false);
	}

	/// <summary>
	/// Reverse of startBackGroundHide: starts transparent, waits half a second, then fades in over
	/// about half a second, so the results UI appears over an opaque background.
	/// </summary>
	private IEnumerator finishShow () {
		Debug.Log("FINISH");
		finishBackground.gameObject.SetActive (true);
		var c = finishBackground.color;
		c.a = 0;
		finishBackground.color = c;
		yield return new WaitForSeconds (0.5f);
		var alpha = finishBackground.color;
		while (finishBackground.color.a < 1) {
			alpha.a += Time.deltaTime * 2;
			finishBackground.color = alpha;
			yield return null;
		}
		
		// Campaign races set trace mode FINISH_ANIM and skip both the other prefabs and the record
		// upload; all other races use FINISH_OVER.
		if (CampainManager.Instance.IsACampain) {
			TraceManager.Instance.InTraceMode = InTraceMode.FINISH_ANIM;
			var newUI = Instantiate (finishPrefabCampain, finishBackground.transform);
			newUI.SetActive (true);
		} else {
			TraceManager.Instance.InTraceMode = InTraceMode.FINISH_OVER;
			if (TournamentController.Instance.IsActiveTournament) {
				var newUI = Instantiate (finishPrefabTournamentMode, finishBackground.transform);
				newUI.SetActive (true);
			} else {
				var newUI = Instantiate (finishPrefabSingleMode, finishBackground.transform);
				newUI.SetActive (true);
			}
			if (RaceManager.Config.GameType == GameType.Survival) {
				saveTrackRecord ();
			}
		}
	}

	/// <summary>
	/// Copies the current car's identity, stats, level and paint, together with the race's score
	/// and track settings, into a RaceRecord. Nothing is uploaded when the player name is "player"
	/// in any letter case.
	/// </summary>
	private void saveTrackRecord(){
		RaceRecord record = new RaceRecord ();
		CarData data = ProfileData.CurrentCar;
		record.carId = data.carId;
		record.carK = data.Stars;
		record.ms = data.Config.ms;
		record.ac = data.Config.a;
		record.c = data.Config.c;
		record.carLevel = GameData.Instance.GameDataBase.GetCarLevelById (data.carId);


		record.gameType = RaceManager.Config.GameType;
		record.playerName = ProfileData.Instance.PlayerData.PlayerName;
		record.playerLevel = ProfileData.Instance.PlayerData.PlayerLevel;
		record.score = ScoreManager.Score;
		record.trackType = RaceManager.Config.Track;
		record.trafficMode = RaceManager.Config.Mode;
		record.trackId = GameManager.Instance.CurrentTraceId;
		record.diskIndex = data.DiskAndColorIndex [0];
		record.colorIndex = data.ColorBodyIndex;
		if (record.playerName.ToLower () != "player") {
			FirebaseController.SaveTrackDataPost (record);
		}

	}

	/// <summary>
	/// Does nothing if no creator has woken; otherwise it also stops the car signal sound and the
	/// engine as the fade starts.
	/// </summary>
	public static void FinishShow () {

		if (Instance != null) {
			Instance.StartCoroutine (Instance.finishShow ());
			AudioController.CarSignalSoundStop ();
			GameManager.Instance.CurrentCar.engineRunning = false;
		}
	}

	/// <summary>
	/// Needs Instance to have been set by Awake, because the level-up panel is parented under it.
	/// </summary>
	public static void CheckLevelReward () {
		if (ProfileData.Instance.PlayerData.levelRewardFlag) {
			Debug.Log ("Instantiate_LEVEL_UP");
			LevelRewardsChecker lr = Instantiate (Instance.levelRewardPrefab, Instance.transform);
			lr.show ();
		}
	}
}
