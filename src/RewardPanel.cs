/*
 * Reward popup held in a static instance that is cleared on destroy. Show runs initialize, which
 * picks the icon, text and visible images for the reward's type, then opens the panel. The
 * overload that takes a bool first restyles the title for a won or lost contract. For money
 * rewards, initialize remembers the reward, its unscaled value and its money type, and the
 * rewarded-ad doubling flow reuses them later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class RewardPanel : PopUp
{
    public static RewardPanel Instance;

    [SerializeField] private Text textValueField;

    [SerializeField] private Image imageValueField;

    [SerializeField] private Image imageDetailField;
    [SerializeField] private Image imageDetailCar;

    [SerializeField] private Image imageContractFuel;
    public Button showAdvButton;

    [SerializeField] private ButtonColor OkButton;

    public MoneyType moneyType;
    private Reward lastReward;
    private int moneyValue;

    [SerializeField] private Image TitleImage;
    [SerializeField] private Image Cross;
    [SerializeField] private Text TitleText;
    [SerializeField] private Text TitleText_lose;

    public static bool IsShowing
    {
        // isActiveAndEnabled is false when the panel object is inactive or this component is
        // disabled.
        get => Instance != null && Instance.isActiveAndEnabled;
    }

    /// <summary>
    /// Lost styling means a red title, the lose text, a red OK button and a cross. Won styling
    /// means a white title and a green button. The one-argument Show leaves whatever styling this
    /// last set.
    /// </summary>
    public void ConditionWon(bool trigger)
    {
        if(!trigger)
        {
            TitleImage.color = Color.red;
            TitleText_lose.gameObject.SetActive(true);
            TitleText_lose.text = Localizator.Get("contract_lose");
            OkButton.buttonType = ButtonColor.ButtonType.Red;
        }
        else
        {
            TitleImage.color = Color.white;
            OkButton.buttonType = ButtonColor.ButtonType.Green;
        }
        TitleText.gameObject.SetActive(trigger);
        TitleText_lose.gameObject.SetActive(!trigger);
        Cross.gameObject.SetActive(!trigger);
    }

    private void Awake()
    {
        Instance = this;
    }

    private void initialize(Reward reward, int factor)
    {
        // A null reward skips all filling and calls hide.
        if (reward == null)
        {
            hide();
            return;
        }
        TitleText.text = Localizator.Get("ingame_reward");
        switch (reward.Type)
        {
            case GiftType.Money:
                imageDetailField.gameObject.SetActive(false);
                // The text shows the scaled amount while moneyValue keeps the unscaled one, e.g.
                // Value 100 with factor 2 shows "200" and stores 100.
                textValueField.text = (reward.Value * factor).ToString();
                moneyValue = reward.Value;
                moneyType = (MoneyType)reward.SubIndex;
                string imageFileName = string.Empty;
                switch (reward.SubIndex)
                {
                    case (int)MoneyType.Silver:
                        imageFileName = "Silver";
                        imageValueField.gameObject.SetActive(true);
                        imageContractFuel.gameObject.SetActive(false);
                        break;
                    case (int)MoneyType.Gold:
                        imageFileName = "Gold";
                        imageValueField.gameObject.SetActive(true);
                        imageContractFuel.gameObject.SetActive(false);
                        break;
                    // For contract fuel, imageValueField is hidden and a separate image shows,
                    // though the sprite still loads into imageValueField.
                    case (int)MoneyType.Fuel:
                        imageValueField.gameObject.SetActive(false);
                        imageContractFuel.gameObject.SetActive(true);
                        imageFileName = "contract_fuel";
                        break;
                }
                imageValueField.sprite = Resources.Load<Sprite>("UI/MoneyReward/" + imageFileName);
                // The double-reward button is switched only in the showroom_test scene, where it
                // is on during an active tournament. In other scenes it keeps its last state.
                if (SceneManager.GetActiveScene().name == "showroom_test")
                {
                    if (TournamentController.Instance.IsActiveTournament)
                    {
                        showAdvButton.gameObject.SetActive(true);
                        showAdvButton.interactable = true;
                    }
                    else
                        showAdvButton.gameObject.SetActive(false);
                }

                // lastReward is set only here, so the ad flow replays the last money reward shown.
                lastReward = reward;
                break;
            case GiftType.Car:
            case GiftType.Unlockcar:
                imageDetailField.gameObject.SetActive(false);
                imageValueField.gameObject.SetActive(true);
                imageContractFuel.gameObject.SetActive(false);
                showAdvButton.gameObject.SetActive(false);
                // A Value of 0 means no rent count: Unlockcar shows the chapter congratulation and
                // Car shows the "daily_forever" text. Otherwise the rent text gets Value times
                // factor, e.g. 5 with factor 2 gives 10.
                if (reward.Value == 0)
                {
                    if (reward.Type == GiftType.Unlockcar)
                    {
                        TitleText.text = string.Format(Localizator.Get("campain_chapter_congratulate"), CampainManager.Instance.TempChapterNumber);
                        textValueField.text = Localizator.Get("car_unlocked");
                    }
                    else
                    {
                        textValueField.text = Localizator.Get("daily_forever");
                    }
                }
                else
                {
                    textValueField.text = string.Format(Localizator.Get("rent_current"), reward.Value * factor);
                }

                var automobile = GameData.Instance.GameDataBase.GetCarById(reward.SubIndex);
                if (automobile != null)
                {
                    imageValueField.sprite = Resources.Load<Sprite>("Cars/Icons/" + automobile.NameId);
                }
                else
                {
                    hide();
                }
                break;
            case GiftType.Detail:
                showAdvButton.gameObject.SetActive(false);
                imageValueField.gameObject.SetActive(false);
                imageDetailField.gameObject.SetActive(true);
                imageContractFuel.gameObject.SetActive(false);
                // GetFullDetailIcons supplies the detail icon at index 0 and the car icon at index
                // 1.
                imageDetailField.sprite = reward.GetFullDetailIcons()[0];
                imageDetailCar.sprite = reward.GetFullDetailIcons()[1];
                textValueField.text = (reward.Value * factor).ToString();
                break;
            default:
                imageValueField.gameObject.SetActive(true);
                imageContractFuel.gameObject.SetActive(false);
                imageDetailField.gameObject.SetActive(false);
                showAdvButton.gameObject.SetActive(false);
                hide();
                break;
        }
    }

    public static void Show(Reward reward, int factor = 1)
    {
        Debug.Log(Instance);
        if(Instance != null)
        {
            Instance.initialize(reward, factor);
            Instance.show();
        }
    }

    public static void Show(Reward reward, bool wonTrigger, int factor = 1)
    {
        if (Instance != null)
        {
            // ConditionWon runs before initialize, which then sets the title text for the reward.
            Instance.ConditionWon(wonTrigger);
            Instance.initialize(reward, factor);
            Instance.show();
        }
    }

    public static void Hide()
    {
        if (Instance != null)
        {
            Instance.hide();
        }
    }

    public void onClick_yes()
	{
		hide();
	}

	public void onClick_doubleReward()
	{
		// onWatchAdv runs only as the rewarded-ad callback and starts AdvResult as a coroutine.
		AdvController.ShowRewardedAd(onWatchAdv);
	}

	private void onWatchAdv()
	{
		StartCoroutine(AdvResult());
	}

	/// <summary>
	/// Replays the stored money reward at factor 2, then after 0.25 seconds adds moneyValue once.
	/// E.g. a 100 gold reward displays "200" and credits another 100 under MoneySource.Unknown.
	/// </summary>
	private IEnumerator AdvResult()
	{
		Show(lastReward, 2);
		// This must follow Show, because initialize makes the button interactable again during a
		// tournament, and disabling it blocks a second doubling.
		showAdvButton.interactable = false;
		yield return new WaitForSeconds(0.25f);
		ProfileData.Instance.PlayerData.AddMoney(moneyValue, moneyType, MoneySource.Unknown);
	}

	private void OnDestroy()
	{
		// Clearing the static reference turns the static Show and Hide calls into no-ops after the
		// panel is destroyed.
		Instance = null;
	}
}
