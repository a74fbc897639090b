/*
 * Shows a level-up rewards panel once each time the flag is raised. show clears levelRewardFlag,
 * fills the level number and reward values from the level table entry at the player's current
 * level, toggles one container per reward kind and fires the "Go" animation trigger. hide destroys
 * the panel's object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelRewardsChecker : MonoBehaviour
{
	[SerializeField] Animator animator;
	[SerializeField] GameObject container;
	[SerializeField] GameObject goldContainer;
	[SerializeField] GameObject silverContainer;
	[SerializeField] GameObject fuelContainer;
    [SerializeField] GameObject contractFuelContainer;

    [SerializeField] Text goldValue;
	[SerializeField] Text silverValue;
	[SerializeField] Text fuelValue;
    [SerializeField] Text contractFuelValue;

    [SerializeField] Text levelField;
	[SerializeField] Text levelNumberField;

	public void show()
	{
		if(ProfileData.Instance.PlayerData.levelRewardFlag == true)
		{
			ProfileData.Instance.PlayerData.levelRewardFlag = false;
			// Displays one more than PlayerLevel while the reward list is read at PlayerLevel
			// itself, e.g. PlayerLevel 4 shows "5" and reads Levels[4].
			levelNumberField.text = (ProfileData.Instance.PlayerData.PlayerLevel + 1).ToString();

			List<Reward> rewards = GameData.Instance.GameDataBase.Levels[ProfileData.Instance.PlayerData.PlayerLevel].Reward;
			bool goldFlag = false;
			bool silverFlag = false;
			bool fuelFlag = false;
			bool contractFuelFlag = false;

			// When two rewards of the same kind appear, the later value overwrites the earlier
			// text.
			foreach(var x in rewards)
			{
				if(x.Type == GiftType.Money)
				{
					if(x.SubIndex == (int)MoneyType.Gold)
					{
						goldFlag = true;
						goldValue.text = x.Value.ToString();
					}
					else if(x.SubIndex == (int)MoneyType.Silver)
					{
						silverFlag = true;
						silverValue.text = x.Value.ToString();
					}
                    else if (x.SubIndex == (int)MoneyType.Fuel)
                    {
                        contractFuelFlag = true;
                        contractFuelValue.text = x.Value.ToString();
                    }

                }
				else if(x.Type == GiftType.Fuel)
				{
					// A fuel gift shows a localized full-tank label rather than its Value.
					fuelFlag = true;
					fuelValue.text = Localizator.Get("fuel_full_tank");
				}
			}

			// Kinds missing from the list get their containers hidden, so no leftover value from
			// the prefab is visible.
			goldContainer.SetActive(goldFlag);
			silverContainer.SetActive(silverFlag);
			fuelContainer.SetActive(fuelFlag);
            contractFuelContainer.SetActive(contractFuelFlag);
            animator.SetTrigger("Go");
		}
	}

	public void hide()
	{
		Destroy(gameObject);
	}
}
