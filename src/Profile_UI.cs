/*
 * Shows the player's name, level, experience bar and premium markers. It subscribes to
 * PlayerData.onDataUpdated in Awake, unsubscribes in OnDestroy and refreshes once in Start, while
 * OnEnable refreshes the name and premium markers. All reads go through ProfileData.Instance,
 * which must already exist.
 */
using UnityEngine;
using DataBase;
using System.Collections.Generic;
using UnityEngine.UI;

public class Profile_UI : MonoBehaviour {
	public static Profile_UI Instance;

	public Text PlayerName;
	public Image PlayerPhoto;

	public Text PlayerLevel;
	public Text PlayerEXP;
	public Slider EXP_Line;

	public List<CanvasGroup> Premium;


	void Awake(){
		Instance = this;
		// Requires ProfileData.Awake to have run first, otherwise Instance is null.
		ProfileData.Instance.PlayerData.onDataUpdated += onPlayerDataUpdated;
	}

	void Start(){
		onPlayerDataUpdated();
	}

	void OnDestroy()
	{
		ProfileData.Instance.PlayerData.onDataUpdated -= onPlayerDataUpdated;
	}

	void OnEnable(){

		PremiumDataUpdate();

		PlayerName.text = ProfileData.Instance.PlayerData.PlayerName;
		Debug.Log(ProfileData.Instance.PlayerData.PlayerName);
	}
		
	public void onPlayerDataUpdated (){
		Debug.Log ("Profile ui updated");

		// The stored level is zero-based and the next level's entry holds the target: with
		// PlayerLevel 2 the label shows 3 and the bar runs to Levels[3].ExpToLevel.
		if (ProfileData.Instance.PlayerData.PlayerLevel + 1 < GameData.Instance.GameDataBase.Levels.Count) {
			PlayerEXP.text = string.Format ("{0}/{1}", ProfileData.Instance.PlayerData.PlayerExp, (GameData.Instance.GameDataBase.Levels [ProfileData.Instance.PlayerData.PlayerLevel + 1].ExpToLevel));

			if (EXP_Line.maxValue != (GameData.Instance.GameDataBase.Levels [ProfileData.Instance.PlayerData.PlayerLevel + 1].ExpToLevel)) {
				EXP_Line.maxValue = (GameData.Instance.GameDataBase.Levels [ProfileData.Instance.PlayerData.PlayerLevel + 1].ExpToLevel);

			}

			if (EXP_Line.value != ProfileData.Instance.PlayerData.PlayerExp) {
				EXP_Line.value = ProfileData.Instance.PlayerData.PlayerExp;
			}
		} else {

			// At the last level the bar is shown full, as exp/exp.
			PlayerEXP.text = string.Format("{0}/{1}", ProfileData.Instance.PlayerData.PlayerExp, ProfileData.Instance.PlayerData.PlayerExp);
			EXP_Line.maxValue = ProfileData.Instance.PlayerData.PlayerExp;
			EXP_Line.value = ProfileData.Instance.PlayerData.PlayerExp;


		}
		if (PlayerLevel.text != (ProfileData.Instance.PlayerData.PlayerLevel + 1).ToString()) {
			PlayerLevel.text = (ProfileData.Instance.PlayerData.PlayerLevel + 1).ToString();
		}
	}

	public void PremiumDataUpdate(){

		foreach (CanvasGroup cg in Premium) {
			// Every marker is dimmed first, then activated ones are set fully opaque.
			cg.alpha = 0.3f;
		}

		if (ProfileData.Instance.PlayerData.ActivatedPremiums == null) {
			return;
		}

			foreach(int i in ProfileData.Instance.PlayerData.ActivatedPremiums){
				// Id i lights Premium[i] only when i is below Count - 1: with four groups, ids 0
				// to 2.
				if (Premium.Count - 1 > i) {
					Debug.Log (i + " Activated");
					Premium [i].alpha = 1;
				}

		} 
		}			

	}
