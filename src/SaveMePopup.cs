/*
 * Runs the save-me popup shown when a race ends by crash or time-out. Show stores the reason and
 * activates the object, and OnEnable then fills in the title, price, progress and premium or
 * non-premium buttons. OnEnable also starts a 5-second countdown that goes to the finish screen.
 * The resume buttons (premium, rewarded ad or gold) stop the countdown, restore the HUD and
 * continue the race after InGameUI's timer. Several handlers set Time.timeScale to 0 or 1, and
 * OnDisable always restores it to 1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.Collections;

public class SaveMePopup : MonoBehaviour
{
    private static SaveMePopup Instance;

    [SerializeField] private Text saveMePrice;
    [SerializeField] private Button advButton;

    [SerializeField] private Text[] titleFields;
    [SerializeField] GameObject singleTitleContainer;
    [SerializeField] GameObject campainTitleContainer;

    [SerializeField] Text campainProgress;
    [SerializeField] Color completeQuestColor, uncompleteQuestColor;

    [SerializeField] RectTransform bottomContainer;

    [SerializeField] GameObject nonPremButtonsContainer, premButtonsContainer;

    private GameOverType gameOverType;

    private void Awake()
    {
        // The instance is stored before the object hides itself, so the static Show and Hide still
        // reach it while it is inactive.
        Instance = this;
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // WaitForSeconds uses scaled time, so the countdown is paused while the ad or gold
        // handlers hold timeScale at 0.
        StartCoroutine(waitForTheEnd());
        advButton.interactable = AdvController.IsReady;

        saveMePrice.text = GameData.Instance.GameDataBase.SaveMePrice.PriceCount.ToString();

        campainTitleContainer.SetActive(true);
        singleTitleContainer.SetActive(false);

        switch (gameOverType)
        {
            case GameOverType.Crash:
                titleFields[0].text = titleFields[1].text = Localizator.Get("crash");
                break;

            case GameOverType.TimeOver:
                titleFields[0].text = titleFields[1].text = Localizator.Get("time_is_over");
                break;
        }

        if (CampainManager.Instance.IsACampain)
        {
            fillCampainProgress();
        }
        else
        {
            fillSingleGameProgress();
        }

        Debug.Log(ProfileData.Instance.PlayerData.IsPremiumActive(3));
        premButtonsContainer.SetActive(ProfileData.Instance.PlayerData.IsPremiumActive(3));
        nonPremButtonsContainer.SetActive(!ProfileData.Instance.PlayerData.IsPremiumActive(3));
    }

    private void fillSingleGameProgress()
    {
        campainProgress.color = uncompleteQuestColor;
        campainProgress.text = ScoreManager.GetActualScore().ToString();
    }

    private void fillCampainProgress()
    {
        // Compares the actual score with the quest's next cup target.
        int limit = GetCondition(GameData.Instance.GameDataBase.ChaptersCampain[CampainManager.Instance.CurrentChapter].QuestCampain[CampainManager.Instance.CurrentQuest].Cups);
        bool complete = ScoreManager.GetActualScore() >= limit;

        campainProgress.color = complete ? completeQuestColor : uncompleteQuestColor;
        campainProgress.text = string.Format("{0}/{1}", ScoreManager.GetActualScore(), limit);
    }

    /// <summary>
    /// Returns the first cup target the score has not yet reached. With targets [1000, 2500, 5000],
    /// a score of 3000 gives 5000. Once all are reached it returns the third cup's target, so 6000
    /// shows as 6000/5000 in the complete colour.
    /// </summary>
    int GetCondition(Cup[] cups)
    {
        foreach (Cup c in cups)
        {
            if (ScoreManager.GetActualScore() < c.ScoreToWin)
            {
                return c.ScoreToWin;
            }
        }
        return cups[2].ScoreToWin;
    }

    private void OnDisable()
    {
        Time.timeScale = 1;
    }

    IEnumerator waitForTheEnd()
    {
        yield return new WaitForSeconds(5);
        Hide();
        FinishUICreator.FinishShow();
    }

    /// <summary>
    /// Continues the race for free in the premium case: it restores the HUD, cancels the finish
    /// countdown and resumes the race after the HUD timer.
    /// </summary>
    public void onClick_saveFreePrem()
    {
        InGameUI.HideSaveMe();
        InGameUI.ShowTimer(() =>
        {
            RaceManager.ContinueRace();
        });
        Time.timeScale = 1;
        StopAllCoroutines();
    }

    public void onClick_saveAdv()
    {
        // Pauses the game and disables the button so the ad cannot be requested twice. onWatch
        // resumes the race.
        Time.timeScale = 0;
        advButton.interactable = false;
        StopAllCoroutines();
        AdvController.ShowRewardedAd(onWatch);
    }

    void onWatch()
    {
        Time.timeScale = 1;
        InGameUI.HideSaveMe();
        InGameUI.ShowTimer(() =>
        {
            RaceManager.ContinueRace();
        });
    }

    /// <summary>
    /// Pauses while paying. A successful payment resumes like the other save options. A failed one
    /// opens the not-enough-money screen, whose close callback restores the time scale.
    /// </summary>
    public void onClick_saveGold()
    {
        Time.timeScale = 0;
        Price saveMe = GameData.Instance.GameDataBase.SaveMePrice;
        if (ProfileData.Instance.PlayerData.SpendMoney(saveMe, MoneySource.Unknown))
        {
            InGameUI.HideSaveMe();
            InGameUI.ShowTimer(() => { RaceManager.ContinueRace(); });

            Time.timeScale = 1;
            StopAllCoroutines();
        }
        else
        {
            NotEnoughMoneyUI.Show(MoneyType.Gold, onHideNotEnoughMoney);
        }
    }

    void onHideNotEnoughMoney()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Gives up the save: it cancels the countdown and goes to the finish screen right away.
    /// </summary>
    public void onClick_continue()
    {
        StopAllCoroutines();
        Time.timeScale = 1;
        Hide();
        FinishUICreator.FinishShow();
    }

    /// <summary>
    /// The reason must be set before activation, because OnEnable reads it to pick the title.
    /// </summary>
    public static void Show(GameOverType gameOverType)
    {
        Instance.gameOverType = gameOverType;
        Instance.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        Instance.gameObject.SetActive(false);
    }
}
