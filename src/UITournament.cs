/*
 * Runs the tournament main screen and its navigation. Awake publishes the component as Instance.
 * Each OnEnable finds the tournament camera by tag, places it for the current car, registers this
 * screen with TournamentController and calls Initialize, which shows the reward of the quest in
 * play with either a live timer or a progress count. Opening the partnership panel or the chests
 * clones the shared Back button as a temporary button; its handler closes that view, restores
 * canvas sorting, sets TournamentController back to MAIN and destroys the clone. UpdateStats fills
 * the upgrade panel for the current car.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

[System.Serializable]
public class T_SeasonPanel
{
    public Image BackGroundImage;
    public Text SeasonText;
    public Text SeasonTimer;
}

/// <summary>
/// Reward tile for the current quest; Initialize switches between _Image and _RawImage by reward
/// type, and CounterRewardText holds either a timer or a progress count.
/// </summary>
[System.Serializable]
public class T_RewardPanel
{
    public Image PanelImage;
    public Image _Image;
    public RawImage _RawImage;
    public Text RewardText;

    public Text CounterRewardText;
    public Text Value_RewardText;
}

[System.Serializable]
public class T_LeaguePanel
{
    public Image CupImage;
    public Text LeagueText;
    public Text LeagueScore;
}

[System.Serializable]
public class T_ButtonPanel
{
    public RectTransform ButtonsPanel;

    public Button LeaderButton;
    public Button GoButton;
}

public class UITournament : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so callers such as HideTempBack can test it for null.
    /// </summary>
    public static UITournament Instance;

    public T_SeasonPanel SeasonPanel;
    public T_LeaguePanel LeaguePanel;
    public T_RewardPanel RewardPanel;
    public T_UpgradePanel UpgradePanel;
    public T_ButtonPanel ButtonPanel;

    public GameObject MainPanel;
    public UIParthnership Parthnership;
    public GameObject LeaderboardPanel;
    /// <summary>
    /// Temporary clone of the shared Back button; the partnership and chest views both store their
    /// clone here.
    /// </summary>
    Button tempBtn;

    public Button ChestButton;

    public Sprite[] Cups;
    public Coroutine UICoroutine;

    [SerializeField] Camera TournnamentCamera;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Halts TournamentQuestController's coroutines when that controller still exists, then this
    /// component's own.
    /// </summary>
    void OnDestroy()
    {
        if (TournamentQuestController.Instance != null)
        {
            TournamentQuestController.Instance.StopAllCoroutines();
        }

        StopAllCoroutines();

        Instance = null;
    }

    #region Buttons
    public void onClick_leaderboard()
    {
        LeaderboardPanel.SetActive(true);
        TournamentController.Instance.TournamentState = TournamentState.LEADERBOARD;
    }

    #endregion

    #region Quests
    /// <summary>
    /// Rewrites the counter once per second with the controller's timer for the state captured at
    /// start. The loop checks enabled, so it ends after UIParthnership disables this component; it
    /// waits before writing, so the first update comes one second in.
    /// </summary>
    IEnumerator ActiveTimerOrCount(QuestState state)
    {
        while(this.enabled == true)
        {
            yield return new WaitForSeconds(1f);

            RewardPanel.CounterRewardText.text = TournamentQuestController.Instance.Timer(state);
        }
    }
    #endregion

    /// <summary>
    /// Activating the partnership panel runs its OnEnable, which disables this component. The clone
    /// is parented beside the original with worldPositionStays false, so it keeps its local layout.
    /// </summary>
    public void OnClick_Parthnership()
    {
        Parthnership.gameObject.SetActive(true);
        MainPanel.SetActive(false);

        tempBtn = Instantiate(UIPanelController.Instance.Back);

        tempBtn.transform.SetParent(UIPanelController.Instance.Back.transform.parent, false);

        UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = false;

        tempBtn.onClick.AddListener(OnClick_ParthnershipBack);

        TournamentController.Instance.TournamentState = TournamentState.PARTHNERSHIP;
    }

    /// <summary>
    /// Does nothing when no screen or no temporary button exists.
    /// </summary>
    public static void HideTempBack()
    {
        if(Instance != null && Instance.tempBtn != null)
        {
            Destroy(Instance.tempBtn.gameObject);
        }
    }

    /// <summary>
    /// Unlike the partnership view, opening this keeps the main panel visible and leaves the
    /// tournament state unchanged.
    /// </summary>
    public void OnClick_Chest()
    {
        ChestsPopup.Show();
        tempBtn = Instantiate(UIPanelController.Instance.Back);

        tempBtn.transform.SetParent(UIPanelController.Instance.Back.transform.parent, false);

        UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = false;

        tempBtn.onClick.AddListener(OnClick_ChestBack);
    }

    public void OnClick_ChestBack()
    {
        ChestsPopup.Hide();

        Destroy(tempBtn.gameObject);

        UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = true;

        TournamentController.Instance.TournamentState = TournamentState.MAIN;
    }

    /// <summary>
    /// Deactivating the partnership panel first runs its OnDisable, which re-enables this component
    /// and so reinitializes the screen before the state is set to MAIN.
    /// </summary>
    public void OnClick_ParthnershipBack()
    {
        Parthnership.gameObject.SetActive(false);
        UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = true;

        MainPanel.SetActive(true);

        TournamentController.Instance.TournamentState = TournamentState.MAIN;

        Destroy(tempBtn.gameObject);
    }

    /// <summary>
    /// Motor, turbo and wheels each take the same steps: clamp the stored level to the last valid
    /// index of the car's list, light level % 6 stars, and color the icon by tier. For example,
    /// level 8 on a list of 12 entries lights 2 stars; on a list of 5 it is clamped to 4 and lights
    /// 4.
    /// </summary>
    public void UpdateStats()
    {
        // Car id 34 gets its own camera position; OnEnable makes the same check.
        if (ProfileData.CurrentCar.carId == 34)
        {
            TournnamentCamera.transform.position = new Vector3(-6.8f, 2.8f, 13f);
        }
        else
        {
            TournnamentCamera.transform.position = new Vector3(-4.4f, 1.9f, 7.8f);
        }

        var loadedCar = ProfileData.CurrentCar;
        var loadedAuto = ProfileData.CurrentAuto;

        UpgradePanel.T_CarRating.text = Singleton<GameManager>.Instance.CurrentCar.Stars.ToString("0.00");

        int maxLevel = loadedAuto.Motor.Count - 1;
        int currentLevel = Mathf.Clamp(loadedCar.IndexLevelMotor, 0, maxLevel);
        int currentTier = UpgradeItemUI.GetCurrentTear(currentLevel);
        SetStarsColor(currentLevel % 6, UpgradePanel.MSStars);
        UpgradePanel.MSImage.color = UpgradeItemUI.GetColorByTear(currentTier);
        UpgradePanel.MSValue.text = Mathf.RoundToInt(loadedCar.Config.ms).ToString();


        maxLevel = loadedAuto.Turbo.Count - 1;
        currentLevel = Mathf.Clamp(loadedCar.IndexLevelTurbo, 0, maxLevel);
        currentTier = UpgradeItemUI.GetCurrentTear(currentLevel);
        SetStarsColor(currentLevel % 6, UpgradePanel.AcStars);
        UpgradePanel.AcImage.color = UpgradeItemUI.GetColorByTear(currentTier);
        UpgradePanel.AcValue.text = Mathf.RoundToInt(loadedCar.Config.a).ToString();

        maxLevel = loadedAuto.Wheels.Count - 1;
        currentLevel = Mathf.Clamp(loadedCar.IndexLevelWheels, 0, maxLevel);
        currentTier = UpgradeItemUI.GetCurrentTear(currentLevel);
        SetStarsColor(currentLevel % 6, UpgradePanel.CStars);
        UpgradePanel.CImage.color = UpgradeItemUI.GetColorByTear(currentTier);
        UpgradePanel.CValue.text = Mathf.RoundToInt(loadedCar.Config.c).ToString();
    }

    /// <summary>
    /// The first activeStarsNumber images are opaque white and the rest white at 30% alpha; 0 dims
    /// them all, and a count at or above the array length lights them all.
    /// </summary>
    public void SetStarsColor(int activeStarsNumber, Image[] starsImages)
    {
        for (int i = 0; i < starsImages.Length; i++)
        {
            starsImages[i].color = (i < activeStarsNumber)
                ? Color.white
                : new Color(1f, 1f, 1f, 0.3f);
        }
    }

    /// <summary>
    /// Unmatched SubIndex values fall back to the silver sprite.
    /// </summary>
    private Sprite LoadMoneySprite(int subIndex)
    {
        switch (subIndex)
        {
            case (int)MoneyType.Silver:
                return Resources.Load<Sprite>("UI/MoneyReward/Silver");
            case (int)MoneyType.Gold:
                return Resources.Load<Sprite>("UI/MoneyReward/Gold");
            default:
                return Resources.Load<Sprite>("UI/MoneyReward/Silver");
        }
    }

    #region OnClick
    /// <summary>
    /// Leaves the screen: turns off the camera and garage light and removes this screen's handlers
    /// from the shared Back, NextCar and PrevCar buttons.
    /// </summary>
    void OnClick_Back()
    {
        TournnamentCamera.enabled = false;

        GarageTournamentManager.SwitchLight(false);

        UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = false;

        UIPanelController.Instance.Back.onClick.RemoveListener(OnClick_Back);
        UIPanelController.Instance.NextCar.onClick.RemoveListener(UpdateStats);
        UIPanelController.Instance.PrevCar.onClick.RemoveListener(UpdateStats);
    }
    #endregion

    #region OnEnable
    void OnEnable()
    {
        // The camera is looked up by tag on every enable; FindGameObjectWithTag returns null when
        // no object has the tag, and GetComponent would then throw.
        TournnamentCamera = GameObject.FindGameObjectWithTag("TournamentCamera").GetComponent<Camera>();
        TournnamentCamera.enabled = true;

        if (ProfileData.CurrentCar.carId == 34)
        {
            TournnamentCamera.transform.position = new Vector3(-6.8f, 2.8f, 13f);
        }
        else
        {
            TournnamentCamera.transform.position = new Vector3(-4.4f, 1.9f, 7.8f);
        }

        // The garage light is switched on only when the chests popup is not showing.
        if (ChestsPopup.IsShowing == false)
            GarageTournamentManager.SwitchLight(true);

        TournamentController.Instance.PanelTournament = this;

        Initialize();
    }
    #endregion

    /// <summary>
    /// In QUEST_IN_DELAY the tile shows the quest after the current one, which is waiting to
    /// unlock; every other state falls through to the current quest index.
    /// </summary>
    private TournamentQuest getCurrentQuest(QuestState state)
    {
        switch (state)
        {
            case QuestState.NOT_TRIGGERED:
                break;
            case QuestState.QUEST_IN_PROGRESS:
                break;
            case QuestState.QUEST_COMPLETED:
                break;
            case QuestState.QUESTS_IS_FINISHED:
                break;
            case QuestState.QUESTS_IS_REFRESH:
                break;
            case QuestState.QUEST_IN_DELAY:
                return TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain[ProfileData.Instance.PlayerData.QuestData.currentQuest + 1];
        }
        return TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain[ProfileData.Instance.PlayerData.QuestData.currentQuest];
    }

    /// <summary>
    /// Stops the running counter first, because Initialize starts a new one on each pass.
    /// </summary>
    public void UpdateUI()
    {
        if (UICoroutine != null)
            StopCoroutine(UICoroutine);

        OnEnable();
    }

    #region Initialize
    /// <summary>
    /// Removing listeners before each add keeps one handler on the reward tile and the chest button
    /// across repeated calls.
    /// </summary>
    public void Initialize()
    {
        UIPanelController.Instance.PrevCar.transform.parent.GetComponent<Canvas>().overrideSorting = true;

        RewardPanel.PanelImage.GetComponent<Button>().onClick.RemoveAllListeners();
        RewardPanel.PanelImage.GetComponent<Button>().onClick.AddListener(OnClick_Parthnership);
        UIPanelController.Instance.Back.onClick.AddListener(OnClick_Back);

        Debug.Log(TournamentController.Instance.leagueIndex + ": League");
        Debug.Log(ProfileData.Instance.PlayerData.QuestData.currentQuest + ": quest");

        TournamentQuest currentQuest = getCurrentQuest(TournamentQuestController.Instance.State);

        // Car rewards use a RawImage texture; every other type uses a sprite. The other image is
        // hidden.
        if(currentQuest.Reward[0].Type == GiftType.Car)
        {
            RewardPanel._RawImage.texture = currentQuest.Reward[0].GetIcon().texture;
            RewardPanel._RawImage.gameObject.SetActive(true);
            RewardPanel._Image.gameObject.SetActive(false);
        }
        else
        {
            RewardPanel._Image.sprite = currentQuest.Reward[0].GetHighQualityIcon();
            RewardPanel._Image.gameObject.SetActive(true);
            RewardPanel._RawImage.gameObject.SetActive(false);
        }
        RewardPanel.Value_RewardText.text = currentQuest.Reward[0].Value.ToString();

        // Every state except QUEST_IN_PROGRESS gets a per-second timer; in progress shows a static
        // count such as 3 / 5.
        if (TournamentQuestController.Instance.State != QuestState.QUEST_IN_PROGRESS)
        {
            UICoroutine = StartCoroutine(ActiveTimerOrCount(TournamentQuestController.Instance.State));
        }
        else
        {
            // The goal is read from the loaded season, as getCurrentQuest reads the quest.
            RewardPanel.CounterRewardText.text = ProfileData.Instance.PlayerData.QuestData.subQuest + " / " + TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain[ProfileData.Instance.PlayerData.QuestData.currentQuest].Condition.Value;
        }

        ChestButton.onClick.RemoveListener(OnClick_Chest);
        ChestButton.onClick.AddListener(OnClick_Chest);

        StartCoroutine(PopupShow());
    }

    /// <summary>
    /// Calls ChestsPopup.SetAsLastSib one second after Initialize starts it.
    /// </summary>
    public IEnumerator PopupShow()
    {
        yield return new WaitForSeconds(1f);

        ChestsPopup.SetAsLastSib();
    }

    #endregion
}
