/*
 * Serializable group of UI references for car selection and the contract briefing, set up in the
 * inspector of whichever component owns it. Unity does not serialize Dictionary fields, so
 * CarSprites cannot be filled in the inspector. The IsProgress setter switches between the
 * selection layout and the in-progress layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Selector
{
    #region common

    public Dictionary<int, Sprite> CarSprites;

    public List<Image> ChoiseCarImages;
    public List<Image> AllCarImages;

    public List<Text> ChooseCarRatings;
    public List<Text> AllCarTexts;
    public List<Text> AllCarsRatings;

    public List<Button> ChoiseCarButtons;
    public List<Button> AllCarButtons;

    #endregion

    #region Briefing

    public Text ChoiseRatingText;
    public Text BriefingText;
    public Text FuelText;
    public Text CurrentRatingText;
    public Text RewardText;
    public Text ChanceText;
    public Text Attention;
    public Text SwitchPrice;
    public Text StartPrice;
    public Text SkipPrice;
    public Text SwitchText;
    public Text StartText;
    public Text SkipText;
    public Image SwitchCoin;
    public Image StartCoin;
    public Image SkipCoin;
    public GameObject TextCurrentCars;
    public GameObject TextAllCars;
    public GameObject DownBar;
    public GameObject ProgressBar;
    public Text TimeInAvailable;
    public Text TimeInProgress;
    public Text ContractTimeText;
    public Text ConditionRatingText;
    public Text CurrentCarsCounterText;
    public Text AllCarsCounterText;
    public Text Contract_ID;
    public Text CompletePersent;

    #endregion

    public Button SwitchButton;
    public Button SkipButton;
    public Button StartButton;

    /// <summary>
    /// Write-only switch. True hides the bottom bar, car counters, start and switch buttons and
    /// shows the progress bar and skip button; false does the reverse.
    /// </summary>
    public bool IsProgress
    {
        set
        {
            if (value)
            {
                DownBar.SetActive(false);
                TextAllCars.SetActive(false);
                TextCurrentCars.SetActive(false);
                StartButton.gameObject.SetActive(false);
                SwitchButton.gameObject.SetActive(false);
                ProgressBar.SetActive(true);
                SkipButton.gameObject.SetActive(true);
            }
            else
            {
                DownBar.SetActive(true);
                TextAllCars.SetActive(true);
                TextCurrentCars.SetActive(true);
                StartButton.gameObject.SetActive(true);
                SwitchButton.gameObject.SetActive(true);
                ProgressBar.SetActive(false);
                SkipButton.gameObject.SetActive(false);
            }
        }
    }
}
