/*
 * Drives the garage's main menu screen: it wires each menu button to open its panel, swaps the top
 * and back buttons, and keeps the garage counters and markers up to date. Each panel is loaded
 * from a Resources prefab the first time it is shown and destroyed when it is hidden. A menu
 * button first hides this screen, then builds its panel and calls ShowBack. The Back button
 * reverses this: it reactivates the screen, calls HideBack and runs every Hide method. Awake sets
 * the static Instance and the listeners, OnEnable refreshes the displays, and Start opens an
 * upgrade or tournament view after a short delay when StartState asks for one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MAIN while the back button is hidden (HideBack) and DONT_MAIN after ShowBack or ShowLeaderboard.
/// </summary>
public enum GarageState
{
    MAIN,
    DONT_MAIN
}

public class UIPanelController : MonoBehaviour
{
    /// <summary>
    /// Raised by ShowBack with true and by HideBack with false, so listeners can follow whether the
    /// back button is visible.
    /// </summary>
    public static Action<bool> OnShowBackButton;

    #region Defines

    [HideInInspector]
    public Button CustomBack;

    public GarageState garageState;


    /// <summary>
    /// Set in Awake to the most recently awakened controller; the static Update methods act on it.
    /// </summary>
    public static UIPanelController Instance;
    public static int LastChangeMode;
    /// <summary>
    /// Static, so it survives between scene loads; Start reads it, and overwrites it with
    /// Tournament when a tournament is active.
    /// </summary>
    public static GarageStartState StartState;

    public Button Contracts;
    public Button AutoStore;
    public Button Custom;
    public Button Upgrade;
    public Button Changes;
    public Button Go;
    public Button Back;
    public Button Settings;
    public Button Infos;
    public Button Silver;
    public Button PrevCar;
    public Button NextCar;
    public Button Gold;
    public Button FreeGold;
    public Button Leaderboard;
    public Button FakeButtonTournament;
    public Button Fuel;
    public Button OpenChest;

    public RectTransform NewCarFlag;
    public RectTransform ContractCompleteFlag;
    public RectTransform ContractsFlag;
    public RectTransform UpgradeFlag;

    public RectTransform PanelBars;
    public RectTransform SystemPanel;
    public RectTransform StatsPanel;
    public RectTransform AchivementCarPanel;
    public RectTransform TopPanel;
    public Image TapFingers;

    public Text fuelCounter;
    public Text LastLevelText;
    public Text LastTraceText;

    public InfoPanel Info;

    private RectTransform SettingsPanel;
    private RectTransform MoneyPanel;
    private RectTransform CustomPanel;
    private RectTransform UpgradePanel;
    private RectTransform AutoStorePanel;
    private RectTransform GoPanel;
    private RectTransform DailyPanel;
    private RectTransform LeaderboardPanel;

    private RectTransform CampainPanel;

    /// <summary>
    /// Lazily built: the first read loads the Campain prefab, instantiates it and parents it under
    /// PanelBars, with worldPositionStays set to false so it keeps its local layout; later reads
    /// return the same instance.
    /// </summary>
    public RectTransform _CampainPanel
    {
        get
        {
            if (CampainPanel != null)
                return CampainPanel;

            CampainPanel = Instantiate(Resources.Load<GameObject>("Campain/Panel[Campain]").GetComponent<RectTransform>());
            CampainPanel.SetParent(PanelBars, false);
            return CampainPanel;
        }
        set
        {
            // Only a null assignment has an effect, and it destroys the panel; assigning any other
            // value is ignored. The field is not cleared, but once Unity has destroyed the object
            // the null check in the getter treats it as missing and builds a new one.
            if (value == null)
                Destroy(CampainPanel.gameObject);
        }
    }

    public bool IsActiveTournaments;
    private RectTransform TournamentPanel;

    /// <summary>
    /// Built on first read in the same way as the campaign panel, from the UI/Panel[Tournament]
    /// prefab.
    /// </summary>
    public RectTransform _TournamentPanel
    {
        get
        {
            if (TournamentPanel != null)
                return TournamentPanel;

            TournamentPanel = Instantiate(Resources.Load<GameObject>("UI/Panel[Tournament]").GetComponent<RectTransform>());
            TournamentPanel.SetParent(PanelBars, false);

            return TournamentPanel;
        }
        set
        {
            // Assigning null destroys the panel if one exists and always clears the tournament
            // controller's active flag, so Start will not force tournament mode again.
            if (value == null)
            {
                if (TournamentPanel != null)
                    Destroy(TournamentPanel.gameObject);

                TournamentController.Instance.IsActiveTournament = false;
            }
        }
    }

    private RectTransform ContractsPanel;

    /// <summary>
    /// Read-only and built on first read; HideContracts destroys the instance and clears the field,
    /// so the next read builds a fresh panel.
    /// </summary>
    public RectTransform _ContractsPanel
    {
        get
        {
            if (ContractsPanel != null)
                return ContractsPanel;

            ContractsPanel = Instantiate(Resources.Load<GameObject>("UI/Panel[Contracts]").GetComponent<RectTransform>());
            ContractsPanel.SetParent(PanelBars, false);
            return ContractsPanel;
        }
    }

    [Header("GarageCounters")]
    public GarageCounters[] GarageCounters = new GarageCounters[] { new GarageCounters("StoreCounter"), new GarageCounters("UpgradeCounter"), new GarageCounters("TuningCounter"), new GarageCounters("FuelCounter") };

    private static Coroutine routine;
    #endregion

    /// <summary>
    /// Linear search that returns the first counter whose ID equals the given string, or null when
    /// none matches. Callers here use the result without a null check.
    /// </summary>
    public GarageCounters GetCounters(string id)
    {
        foreach (GarageCounters counter in GarageCounters)
            if (object.Equals(counter.ID, id))
                return counter;
        return null;
    }

    /// <summary>
    /// Static, so it persists across scenes. While it is false the completed-contract flag stays
    /// hidden; once the level and car requirements are met, the contracts flag shows instead.
    /// </summary>
    public static bool flagAlreadyShown = false;

    /// <summary>
    /// Shows the completed-contract flag only when flagAlreadyShown is set and at least one
    /// contract is Completed. The contracts flag is changed only for players at level 4 or above
    /// with more than one car; otherwise its state is left as it was.
    /// </summary>
    public void CheckCompleteContract()
    {
        bool onComplete = false;
        if (ContractManager.Instance != null && ContractManager.Instance.ContractData.UserData.Contracts != null)
        {
            foreach (ContractQuest quest in ContractManager.Instance.ContractData.UserData.Contracts)
            {
                if (quest._state == ContractState.Completed)
                {
                    onComplete = true;
                    break;
                }
            }
        }

        ContractCompleteFlag.gameObject.SetActive(flagAlreadyShown && onComplete);
        if (ProfileData.Instance.PlayerData.PlayerLevel >= 4 && ProfileData.Instance.PlayerData.GetCarsCount() > 1)
        {
            ContractsFlag.gameObject.SetActive(!flagAlreadyShown);
        }
    }

    /// <summary>
    /// Coroutine that waits one second and then shows a pending chapter reward once, clearing both
    /// the reward and the flag so it is not shown again.
    /// </summary>
    public IEnumerator CheckCompleteChapter()
    {
        yield return new WaitForSeconds(1.0f);
        if (CampainManager.Instance.IsShowReward)
        {
            RewardPanel.Show(CampainManager.Instance.TempChapterReward, 1);
            CampainManager.Instance.TempChapterReward = null;
            CampainManager.Instance.IsShowReward = false;

        }
    }


    /// <summary>
    /// Clicking Back through code runs its whole listener chain: it reactivates this screen, hides
    /// the back button and destroys every open panel.
    /// </summary>
    public void ShowMainPanel()
    {
        Back.onClick.Invoke();
    }

    /// <summary>
    /// Each menu button gets two listeners, added in this order: HideScreen, then its own Show
    /// action. As a result the garage screen is already inactive when the panel opens. Go and Fuel
    /// are not in the HideScreen group.
    /// </summary>
    public void DefaultListeners()
    {
        UnityEngine.Events.UnityAction actionOne = new UnityEngine.Events.UnityAction(HideScreen);

        Contracts.onClick.AddListener(actionOne);
        AutoStore.onClick.AddListener(actionOne);
        Custom.onClick.AddListener(actionOne);
        Upgrade.onClick.AddListener(actionOne);
        Changes.onClick.AddListener(actionOne);
        Settings.onClick.AddListener(actionOne);
        Silver.onClick.AddListener(actionOne);
        Gold.onClick.AddListener(actionOne);
        FakeButtonTournament.onClick.AddListener(actionOne);
        Leaderboard.onClick.AddListener(actionOne);
        // The Back chain is built as one multicast delegate, so a single click restores this
        // screen and the top buttons and tears down every panel that may be open. Each Hide method
        // returns early when its panel is absent.
        actionOne = new UnityEngine.Events.UnityAction(ShowScreen);

        actionOne += new UnityEngine.Events.UnityAction(HideBack);
        actionOne += new UnityEngine.Events.UnityAction(HideSettings);
        actionOne += new UnityEngine.Events.UnityAction(HideMoneyStore);
        actionOne += new UnityEngine.Events.UnityAction(HideUpgrade);
        actionOne += new UnityEngine.Events.UnityAction(HideAutostore);
        actionOne += new UnityEngine.Events.UnityAction(HideCustom);
        actionOne += new UnityEngine.Events.UnityAction(HideGo);
        actionOne += new UnityEngine.Events.UnityAction(HideLeaderboard);
        actionOne += FuelPanel.Hide;
        actionOne += new UnityEngine.Events.UnityAction(HideTournament);
        actionOne += new UnityEngine.Events.UnityAction(HideContracts);


        Back.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowSettings);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        Settings.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowMoneyStore);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        Silver.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowGoldStore);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        Gold.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowAutostore);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        AutoStore.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowCustom);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        Custom.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowUpgrade);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        Upgrade.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowGo);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        Changes.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(FuelPanel.Show);
        Fuel.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowTournament);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        FakeButtonTournament.onClick.AddListener(actionOne);

        // Contracts gets no ShowBack; ShowContracts hides TopPanel instead, or returns to the main
        // panel when its requirements fail.
        actionOne = new UnityEngine.Events.UnityAction(ShowContracts);
        Contracts.onClick.AddListener(actionOne);

        actionOne = new UnityEngine.Events.UnityAction(ShowLeaderboard);
        actionOne += new UnityEngine.Events.UnityAction(ShowBack);
        Leaderboard.onClick.AddListener(actionOne);


        // GetGoKey runs once here, so LastLevelText shows the mode stored at the time the
        // listeners were wired.
        Go.onClick.AddListener(GoButton);
        GetGoKey();
    }

    /// <summary>
    /// Invokes Changes first, which hides this screen and builds the map selection panel, before
    /// the stored mode's Go entry is flagged as fast. When LastTraceType was never saved it is set
    /// to 0, so entry 0 is used.
    /// </summary>
    public void GoButton()
    {
        LoadingOverlay.BlackShow(false);
        Changes.onClick.Invoke();

        if (!PlayerPrefs.HasKey("LastTraceType"))
        {
            PlayerPrefs.SetInt("LastTraceType", 0);
        }

        Debug.Log(PlayerPrefs.GetInt("LastTraceType"));
        MapSelectionUI.Instance.Go[PlayerPrefs.GetInt("LastTraceType")].IsFast = true;
    }

    /// <summary>
    /// Same switch that OnEnable makes during a campaign: the campaign panel is shown while the top
    /// bar and this screen are hidden.
    /// </summary>
    public void GoToCampain()
    {
        _CampainPanel.gameObject.SetActive(true);
        TopPanel.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps the stored mode to a localized label; the river variants add the second-direction text.
    /// A value that matches no case leaves the label unchanged.
    /// </summary>
    private void GetGoKey()
    {
        Debug.Log("GetGoKey " + PlayerPrefs.GetInt("LastTraceType"));
        switch (PlayerPrefs.GetInt("LastTraceType"))
        {
            case (int)EnumGame.Campain:
                LastLevelText.text = Localizator.Get("gamemode_campain");
                break;
            case (int)EnumGame.Endless:
                LastLevelText.text = Localizator.Get("gamemode_endless");
                break;
            case (int)EnumGame.Endless_river:
                LastLevelText.text = Localizator.Get("gamemode_endless") + " " + Localizator.Get("second_direction");
                break;
            case (int)EnumGame.Time:
                LastLevelText.text = Localizator.Get("gamemode_time");
                break;
            case (int)EnumGame.Time_river:
                LastLevelText.text = Localizator.Get("gamemode_time") + " " + Localizator.Get("second_direction");
                break;
            case (int)EnumGame.League:
                LastLevelText.text = Localizator.Get("gamemode_league");
                break;
        }
    }
    /// <summary>
    /// Finds the shortest remaining time among InProgress contracts. Times are kept in milliseconds
    /// and the result is in seconds. Example: launched at 10000, TimeToComplete 30, now 25000 gives
    /// (40000 − 25000) / 1000 = 15 s. The loop then counts this down once per second.
    /// </summary>
    private IEnumerator TimerFirstCompleteContract()
    {
        long timeToComplete = 0;
        bool IsCompleteQuests = false;

        foreach (var q in ContractManager.Instance.ContractData.UserData.Contracts)
        {
            if (q._state == ContractState.InProgress)
            {
                var questCompleteTime = q._launchTime + q.TimeToComplete * 1000;
                var questTimeToComplete = (questCompleteTime - ContractManager.Instance.ContractData.NowTime) / 1000;

                if (timeToComplete == 0 || timeToComplete > questTimeToComplete)
                {
                    timeToComplete = questTimeToComplete;
                }
            }
        }

        TimeSpan ts = TimeSpan.FromSeconds(1);
        TimeSpan timeLeftTimeSpan = new TimeSpan(0, 0, (int)timeToComplete);

        while (timeLeftTimeSpan.TotalSeconds > 0)
        {
            yield return new WaitForSeconds(1.0f);
            // Set only if the loop runs at least once, so when no contract is in progress (time 0)
            // the flag ends up hidden.
            IsCompleteQuests = true;
            timeLeftTimeSpan -= ts;
        }

        ContractCompleteFlag.gameObject.SetActive(flagAlreadyShown && IsCompleteQuests);
    }

    public void ShowBack()
    {
        // Moves the system panel to x 192 to make room for the back button; HideBack moves it back
        // to 95.
        SystemPanel.anchoredPosition = new Vector2(192, SystemPanel.anchoredPosition.y);
        Back.gameObject.SetActive(true);
        HideTopButtons();
        garageState = GarageState.DONT_MAIN;
        OnShowBackButton?.Invoke(true);
    }

    public void HideBack()
    {
        SystemPanel.anchoredPosition = new Vector2(95, SystemPanel.anchoredPosition.y);
        Back.gameObject.SetActive(false);
        ShowTopButtons();
        garageState = GarageState.MAIN;
        OnShowBackButton?.Invoke(false);
    }

    public void HideAllTopButtons()
    {
        Back.gameObject.SetActive(false);
        HideTopButtons();
    }

    /// <summary>
    /// The property getter builds the tournament panel on first use.
    /// </summary>
    void ShowTournament()
    {
        _TournamentPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// The implicit bool conversion of the Unity object skips teardown when there is no live panel.
    /// This method also reactivates the screen itself, on top of ShowScreen in the Back chain.
    /// </summary>
    void HideTournament()
    {
        if (TournamentPanel)
            _TournamentPanel = null;

        gameObject.SetActive(true);
    }

    private void HideScreen()
    {
        gameObject.SetActive(false);
    }

    private void ShowScreen()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The settings panel is instantiated next to this screen under the same parent.
    /// SetAlphaTapFingers runs on every call, even when the panel already exists.
    /// </summary>
    void ShowSettings()
    {
        if (SettingsPanel == null)
        {
            SettingsPanel = Resources.Load<RectTransform>("UI/Panel[Settings]");
            SettingsPanel = Instantiate(SettingsPanel, transform.parent);
            SettingsPanel.gameObject.SetActive(true);
        }
        SetAlphaTapFingers();
    }

    /// <summary>
    /// Destroys and clears the panel, then flips the tap-fingers alpha back. The flip happens only
    /// when a panel existed, which keeps it paired with ShowSettings.
    /// </summary>
    void HideSettings()
    {
        if (SettingsPanel != null)
        {
            SettingsPanel.gameObject.SetActive(false);
            Destroy(SettingsPanel.gameObject);
            SettingsPanel = null;
            SetAlphaTapFingers();
        }
    }

    /// <summary>
    /// Parented two levels up rather than next to this screen. It hides the top buttons and sets
    /// DONT_MAIN without calling ShowBack, because its button listener calls ShowBack anyway.
    /// </summary>
    void ShowLeaderboard()
    {
        if (LeaderboardPanel == null)
        {
            LeaderboardPanel = Resources.Load<RectTransform>("UI/Panel[Leaderboard]");
            LeaderboardPanel = Instantiate(LeaderboardPanel, transform.parent.parent);
            LeaderboardPanel.gameObject.SetActive(true);
        }
        HideTopButtons();
        garageState = GarageState.DONT_MAIN;
    }

    /// <summary>
    /// After destroying the panel it clicks Back, so this screen and the top buttons return in the
    /// same step.
    /// </summary>
    public void HideLeaderboard()
    {
        if (LeaderboardPanel != null)
        {
            LeaderboardPanel.gameObject.SetActive(false);
            Destroy(LeaderboardPanel.gameObject);
            LeaderboardPanel = null;

            ShowMainPanel();
        }
    }

    /// <summary>
    /// The silver and gold stores share MoneyPanel. The tab is chosen only when the panel is
    /// created, so a second store click while the panel is open leaves the current tab as it is.
    /// </summary>
    void ShowMoneyStore()
    {
        if (MoneyPanel == null)
        {
            MoneyPanel = Resources.Load<RectTransform>("UI/Panel[RightMoneyBar]");
            MoneyPanel = Instantiate(MoneyPanel, transform.parent);
            MoneyPanel.gameObject.SetActive(true);
            MoneyPanel.GetComponent<BankUI>().onClick_silver();
        }
    }

    void ShowGoldStore()
    {
        if (MoneyPanel == null)
        {
            MoneyPanel = Resources.Load<RectTransform>("UI/Panel[RightMoneyBar]");
            MoneyPanel = Instantiate(MoneyPanel, transform.parent);
            MoneyPanel.gameObject.SetActive(true);
            MoneyPanel.GetComponent<BankUI>().onClick_gold();
        }
    }

    void HideMoneyStore()
    {
        if (MoneyPanel != null)
        {
            MoneyPanel.gameObject.SetActive(false);
            Destroy(MoneyPanel.gameObject);
            MoneyPanel = null;
        }
    }
    void ShowAutostore()
    {
        if (AutoStorePanel == null)
        {
            AutoStorePanel = Resources.Load<RectTransform>("UI/Panel[AutoStore]");
            AutoStorePanel = Instantiate(AutoStorePanel, transform.parent);
            AutoStorePanel.gameObject.SetActive(true);
        }
    }

    void HideAutostore()
    {
        if (AutoStorePanel != null)
        {
            AutoStorePanel.gameObject.SetActive(false);
            Destroy(AutoStorePanel.gameObject);
            AutoStorePanel = null;
        }
    }

    void ShowCustom()
    {
        if (CustomPanel == null)
        {
            CustomPanel = Resources.Load<RectTransform>("UI/Panel[Customization]");
            CustomPanel = Instantiate(CustomPanel, transform.parent);
            CustomPanel.gameObject.SetActive(true);
        }
    }

    void HideCustom()
    {
        if (CustomPanel != null)
        {
            CustomPanel.gameObject.SetActive(false);
            Destroy(CustomPanel.gameObject);
            CustomPanel = null;
        }
    }

    /// <summary>
    /// The quest manager is told about the upgrade menu only when the panel is newly created, and
    /// only if a quest manager exists.
    /// </summary>
    void ShowUpgrade()
    {
        if (UpgradePanel == null)
        {
            UpgradePanel = Resources.Load<RectTransform>("UI/Panel-Upgrades");
            UpgradePanel = Instantiate(UpgradePanel, transform.parent);
            UpgradePanel.gameObject.SetActive(true);

            if (QuestSystem.QuestManager.Instance != null)
                QuestSystem.QuestManager.Instance.ActionGarageUpgradeMenu();
        }
    }

    void HideUpgrade()
    {
        if (UpgradePanel != null)
        {
            UpgradePanel.gameObject.SetActive(false);
            Destroy(UpgradePanel.gameObject);
            UpgradePanel = null;
        }
    }

    /// <summary>
    /// The map selection panel toggles the tap-fingers alpha just as settings does; HideGo toggles
    /// it back.
    /// </summary>
    void ShowGo()
    {
        if (GoPanel == null)
        {
            GoPanel = Resources.Load<RectTransform>("UI/Panel[MapSelection]");
            GoPanel = Instantiate(GoPanel, transform.parent);
            GoPanel.gameObject.SetActive(true);
        }
        SetAlphaTapFingers();
    }

    void HideGo()
    {
        if (GoPanel != null)
        {
            GoPanel.gameObject.SetActive(false);
            Destroy(GoPanel.gameObject);
            GoPanel = null;
            SetAlphaTapFingers();
        }
    }

    /// <summary>
    /// Counts cars whose RentType is FULL and stops once two have been found. Fewer than two, or a
    /// player level below 4, shows an error and clicks Back. Clicking Back is needed because
    /// HideScreen has already deactivated this screen before this listener runs.
    /// </summary>
    void ShowContracts()
    {
        int carsCount = 0;
        foreach (KeyValuePair<string, CarData> item in ProfileData.Instance.PlayerData.CarsFixed)
        {
            if (item.Value.RentType == RentType.FULL)
            {
                ++carsCount;
            }
            if (carsCount > 1)
                break;
        }
        if (carsCount < 2)
        {
            ErrorPanel.Show(ErrorType.CarsRequired, 0);
            ShowMainPanel();
            return;
        }
        if (ProfileData.Instance.PlayerData.PlayerLevel < 4)
        {
            ErrorPanel.Show(ErrorType.LevelRequired, 5);
            ShowMainPanel();
            return;
        }
        // The top bar is hidden while contracts are open; HideContracts restores it.
        _ContractsPanel.gameObject.SetActive(true);
        TopPanel.gameObject.SetActive(false);
    }

    public void HideContracts()
    {
        if (ContractsPanel != null)
        {
            ContractsPanel.gameObject.SetActive(false);
            Destroy(ContractsPanel.gameObject);
            TopPanel.gameObject.SetActive(true);
            ContractsPanel = null;
        }
    }

    public static void ShowFuelButton()
    {
    }

    /// <summary>
    /// Settings and Infos are made non-interactable as well as deactivated.
    /// </summary>
    void HideTopButtons()
    {
        Settings.interactable = Infos.interactable = false;
        Settings.gameObject.SetActive(false);
        Infos.gameObject.SetActive(false);
    }

    void ShowTopButtons()
    {
        Settings.interactable = Infos.interactable = true;
        Settings.gameObject.SetActive(true);
        Infos.gameObject.SetActive(true);
    }

    /// <summary>
    /// Toggles the alpha between 1 and 0.6: a value within 0.01 of 1 becomes 0.6, and anything else
    /// becomes 1. Show and hide calls therefore have to come in pairs, or the dimming ends up
    /// inverted.
    /// </summary>
    private void SetAlphaTapFingers()
    {
        Color c = TapFingers.color;
        if (Math.Abs(c.a - 1f) < 0.01f)
        {
            c.a = 0.6f;
        }
        else
        {
            c.a = 1f;
        }
        TapFingers.color = c;
    }

    /// <summary>
    /// Removes the handler added in Awake so the player data no longer calls this destroyed
    /// controller.
    /// </summary>
    private void OnDestroy()
    {
        ProfileData.Instance.PlayerData.OnChangeFuelCount -= onChangedFuelCount;
    }

    /// <summary>
    /// Ignores the count argument and reads the current and maximum fuel directly, giving text such
    /// as "3/5".
    /// </summary>
    private void onChangedFuelCount(int count)
    {
        GarageCounters c = GetCounters("FuelCounter");
        c.body.text = string.Format("{0}/{1}", ProfileData.Instance.PlayerData.FuelCount, GameData.Instance.GameDataBase.FuelData.MaxCount);
        UpdateFuelCounter();
    }

    #region UpdateGarageInfo

    private void UpdateNewCarMarker()
    {
        NewCarFlag.gameObject.SetActive(AutoStoreUIController.CheckForNewCars());
    }

    public static void UpdateUpgradeMarker()
    {
        // Uses Instance without a null check, unlike the other static updaters.
        Instance.UpgradeFlag.gameObject.SetActive(UpgradeItemUI.IsAnyUpgradeRunning());
    }

    public static void UpdateGarageCounters()
    {
        if (Instance != null)
            Instance.updateGarageCounters();
    }

    /// <summary>
    /// The previous and next arrows appear only when the player has more than one car.
    /// </summary>
    public static void UpdateArrows()
    {
        if (Instance != null)
        {
            bool hasSeveralCars = ProfileData.Instance.PlayerData.GetCarsNumber() > 1;
            Instance.PrevCar.gameObject.SetActive(hasSeveralCars);
            Instance.NextCar.gameObject.SetActive(hasSeveralCars);
        }
    }

    public static void UpdateFuelCounter()
    {
        if (Instance != null)
        {
        }
    }

    /// <summary>
    /// Fills the store, upgrade and tuning counters in the form current/max. The fuel counter is
    /// updated separately by onChangedFuelCount.
    /// </summary>
    private void updateGarageCounters()
    {
        GarageCounters userInfo;

        userInfo = GetCounters("StoreCounter");

        int cars;
        int maxCars;
        ReturnPlayerCars(out cars, out maxCars);
        userInfo.body.text = $"{cars}/{maxCars}";

        userInfo = GetCounters("UpgradeCounter");
        int upgrades;
        int maxUpgrades;
        returnPlayerCustomUpgradeCount(out upgrades, out maxUpgrades);
        userInfo.body.text = $"{upgrades}/{maxUpgrades}";

        userInfo = GetCounters("TuningCounter");
        int tunings;
        int maxTunings;
        returnTuningCounts(out tunings, out maxTunings);
        userInfo.body.text = $"{tunings}/{maxTunings}";
    }

    /// <summary>
    /// current counts the cars the player fully owns (RentType FULL). max is the number of
    /// automobiles in the game database, because maxValueBuy stays 0.
    /// </summary>
    void ReturnPlayerCars(out int current, out int max)
    {
        int maxValueBuy = 0;
        current = 0;
        foreach (KeyValuePair<string, CarData> item in ProfileData.Instance.PlayerData.CarsFixed)
        {
            if (item.Value.RentType == RentType.FULL)
            {
                current++;
            }
        }
        max = maxValueBuy + GameData.Instance.GameDataBase.AutomobileNumber();
    }

    /// <summary>
    /// For motor, wheels and turbo, the maximum is (tier + 1) × 5 and the progress is level index
    /// minus tier. Example: if the motor index is 7 and GetCurrentTear returns 1, the motor adds 6
    /// to current and 10 to max.
    /// </summary>
    void returnPlayerCustomUpgradeCount(out int current, out int max)
    {
        int maxValueMotor = (UpgradeItemUI.GetCurrentTear(ProfileData.CurrentCar.IndexLevelMotor) + 1) * 5;
        int maxValueWheels = (UpgradeItemUI.GetCurrentTear(ProfileData.CurrentCar.IndexLevelWheels) + 1) * 5;
        int maxValueTurbo = (UpgradeItemUI.GetCurrentTear(ProfileData.CurrentCar.IndexLevelTurbo) + 1) * 5;

        int currentMotor = ProfileData.CurrentCar.IndexLevelMotor - UpgradeItemUI.GetCurrentTear(ProfileData.CurrentCar.IndexLevelMotor);
        int currentWheels = ProfileData.CurrentCar.IndexLevelWheels - UpgradeItemUI.GetCurrentTear(ProfileData.CurrentCar.IndexLevelWheels);
        int currentTurbo = ProfileData.CurrentCar.IndexLevelTurbo - UpgradeItemUI.GetCurrentTear(ProfileData.CurrentCar.IndexLevelTurbo);
        current = currentMotor + currentWheels + currentTurbo;
        max = maxValueMotor + maxValueWheels + maxValueTurbo;
    }

    /// <summary>
    /// Counts the purchased disks and colors of the current car against the total number of both.
    /// Example: disks [true, false, false] and colors [true, true] give 3/5.
    /// </summary>
    void returnTuningCounts(out int current, out int max)
    {
        current = 0;
        foreach (var item in ProfileData.CurrentCar.IsDiskPurchased)
        {
            if (item)
                current++;
        }
        foreach (var item in ProfileData.CurrentCar.IsColorPurchased)
        {
            if (item)
                current++;
        }
        max = ProfileData.CurrentCar.IsDiskPurchased.Length + ProfileData.CurrentCar.IsColorPurchased.Length;
    }

    #endregion

    /// <summary>
    /// The listeners are wired once per instance here, so enabling the object again does not add
    /// duplicate listeners.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        DefaultListeners();
        UpdateGarageCounters();

        ProfileData.Instance.PlayerData.OnChangeFuelCount += onChangedFuelCount;
        UpdateFuelCounter();
    }

    /// <summary>
    /// HideBack runs first so the garage always starts in the MAIN state. Requested views are
    /// opened after a 0.1 s wait by clicking their buttons, so the normal listener chains run.
    /// </summary>
    IEnumerator Start()
    {
        HideBack();

        if(TournamentController.Instance.IsActiveTournament)
        {
            StartState = GarageStartState.Tournament;
        }
        switch (StartState)
        {
            case GarageStartState.Upgrade:
                yield return new WaitForSeconds(0.1f);
                Upgrade.onClick.Invoke();
                break;
            case GarageStartState.Tournament:
                yield return new WaitForSeconds(0.1f);
                // Changes opens map selection; the tournament entry is then chosen on top of it.
                Changes.onClick.Invoke();
                MapSelectionUI.ChooseTournament();
                break;
        }

        if (TournamentQuestController.Instance.IsQuestRewardPopupAdd)
        {
            RewardPanel.Show(TournamentQuestController.Instance.CurrentQuest.Reward[0], 1);
            TournamentQuestController.Instance.IsQuestRewardPopupAdd = false;
        }

        // IsSeasonRewardPopupAdd is indexed with true to get the index of a season reward. It is
        // cleared to null after showing, so the popup appears once.
        if (TournamentQuestController.Instance.IsSeasonRewardPopupAdd != null)
        {
            RewardPanel.Show(TournamentManager.Instance.SeasonRewards[TournamentQuestController.Instance.IsSeasonRewardPopupAdd[true]], 1);
            TournamentQuestController.Instance.IsSeasonRewardPopupAdd = null;
        }

        // Waits one frame before checking whether the assessment panel should be shown.
        yield return null;
        if (AssessmentPanel.IsShowing)
        {
            StartCoroutine(AssessmentDelay());
        }
    }

    /// <summary>
    /// Polls once a second while an ad is showing, then opens the assessment panel.
    /// </summary>
    IEnumerator AssessmentDelay()
    {
        while (ShowAdvEachNLoads.IsADV())
        {
            yield return new WaitForSeconds(1.0f);
        }
        AssessmentPanel.Show();
    }

    /// <summary>
    /// Refreshes the markers and counters on every activation. During a tutorial the counters and
    /// stats are hidden, and OpenChest is hidden; this method never shows OpenChest again.
    /// </summary>
    private void OnEnable()
    {
        UpdateUpgradeMarker();
        UpdateArrows();
        UpdateGarageCounters();
        UpdateNewCarMarker();

        bool isNeedActive = !Singleton<GameManager>.Instance.IsActiveTutorial;

        foreach (GarageCounters counter in GarageCounters)
            if (counter.body != null)
                counter.body.gameObject.SetActive(isNeedActive);

        StatsPanel.gameObject.SetActive(isNeedActive);

        if (!isNeedActive)
            OpenChest.gameObject.SetActive(false);

        // When a campaign is active, the screen deactivates itself right away and the campaign
        // panel takes its place. CheckCompleteContract still runs afterwards.
        if (CampainManager.Instance.IsACampain)
        {
            _CampainPanel.gameObject.SetActive(true);
            TopPanel.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        CheckCompleteContract();
    }

    static UnityEngine.Events.UnityAction acq;
}
