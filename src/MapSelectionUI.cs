/*
 * Runs the game mode and track selection screen. Awake fills in the best scores. OnEnable resets
 * the panels to the type list, and the onClick handlers store the chosen mode and game type in
 * static fields that startLoading later passes to the Loader. ChooseMap either buys an unowned
 * track or spends fuel and loads an owned one. Start can replay recorded button clicks through
 * FastIEnum to jump straight back to a tournament or the last track.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuestSystem;

public class MapSelectionUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static ChooseMap and onClick_purchaceYes route through it, and ChooseMap
    /// does nothing while it is null.
    /// </summary>
    public static MapSelectionUI Instance;

    [SerializeField]
    private Button Single_B;
    [SerializeField]
    private Button Campain_B;
    [SerializeField]
    private Button Tournament_B;
    [SerializeField]
    private Button EndlessMode_B;
    [SerializeField]
    private Button TimeMode_B;
    [SerializeField]
    private Button EndlessModeTwo_B;
    [SerializeField]
    private Button TimeModeTwo_B;

    [SerializeField]
    public GameObject ScrollViewLevel;
    [SerializeField]
    public GameObject ScrollViewType;
    [SerializeField]
    public GameObject ScrollViewSingle;

    [SerializeField]
    private GameObject leagueLockPanel;

    /// <summary>
    /// Indexed 0 to 3 in this order: time one-way, time two-way, endless one-way, endless two-way
    /// (see Awake).
    /// </summary>
    [SerializeField]
    private Text[] bestScoreFields;

    /// <summary>
    /// These are static, so the chosen mode, game type and pending purchase outlive any one
    /// instance of this screen.
    /// </summary>
    private static TrafficMode chosenMode;
    private static GameType chosenType;
    private static Trace   chosenTraceData;
    private static TraceContainerUI chosenTraceView;

    [SerializeField]
    private Text tournamentLevelRequired;

    [Header("Tutorial references")]
    [SerializeField]
    public Button singleGameButton;
    /// <summary>
    /// FastGoType is not read in the code shown here. Go and FastTournament hold recorded button
    /// sequences that Start can replay.
    /// </summary>
    public LastChangeType FastGoType = LastChangeType.CAMPAIN_LAST_TRACE;
    public FastSteps[] Go;
    public FastSteps FastTournament;

    public const int leagueLevelLock = 4;

    /// <summary>
    /// Set by ChooseMap before the ownership check, so it changes even when the purchase is then
    /// declined.
    /// </summary>
    public static int ChosenTrackId = 0;
    private static string ChosenTrackSceneName;

    #region init
    private void Awake() //2
    {
        Instance = this;
        int timeOneWayBest = ProfileData.Instance.PlayerData.GetBestScore(GameType.Time, TrafficMode.OneDirection);
        // A best score of 0 means no run yet, so the field is left blank.
        bestScoreFields[0].text = (timeOneWayBest == 0) ? string.Empty : timeOneWayBest.ToString();
        int timeTwoWaysBest = ProfileData.Instance.PlayerData.GetBestScore(GameType.Time, TrafficMode.TwoDirections);
        bestScoreFields[1].text = (timeTwoWaysBest == 0) ? string.Empty : timeTwoWaysBest.ToString();

        int endlessOneWayBest = ProfileData.Instance.PlayerData.GetBestScore(GameType.Endless, TrafficMode.OneDirection);
        bestScoreFields[2].text = (endlessOneWayBest == 0) ? string.Empty : endlessOneWayBest.ToString();
        int endlessTwoWaysBest = ProfileData.Instance.PlayerData.GetBestScore(GameType.Endless, TrafficMode.TwoDirections);
        bestScoreFields[3].text = (endlessTwoWaysBest == 0) ? string.Empty : endlessTwoWaysBest.ToString();
    }

    // Use this for initialization
    private IEnumerator Start() //3
    {
        UIPanelController.ShowFuelButton();
        updateFuelCounter();

        yield return null;

        // Waits two frames before the tutorial flag and the replay start.
        yield return null; 
        
        if (QuestManager.Instance != null)
        {
            QuestManager.Instance.IsReadyTutorial = true;
        }

        // The tournament sequence takes priority over the Go entries. Only the first flagged Go
        // entry is replayed, using the trace type saved in PlayerPrefs under "LastTraceType".
        if (FastTournament.IsFast)
        {
            StartCoroutine(FastIEnum(FastTournament, LastChangeType.TOURNAMENT, false));
        }
        else
        {
            foreach (FastSteps go in Go)
            {
                if (go.IsFast)
                {
                    StartCoroutine(FastIEnum(go, (LastChangeType)PlayerPrefs.GetInt("LastTraceType"), true));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Invokes the recorded buttons in order. With isCondition set, it appends the buttons for the
    /// target screen and continues from the same i, so only the appended buttons are clicked in the
    /// second pass. The appended buttons stay in the list.
    /// </summary>
    private IEnumerator FastIEnum(FastSteps fastSteps, LastChangeType type = LastChangeType.CAMPAIN_LAST_TRACE, bool isCondition = false)
    {
        int i = 0;
        for (; i < fastSteps.steps.Count; ++i)
        {
            fastSteps.steps[i].onClick.Invoke();
        }
        if (isCondition)
        {
            switch (type)
            {
                case LastChangeType.CAMPAIN_LAST_TRACE:
                    {
                        UICampainController UICController = FindObjectOfType(typeof(UICampainController)) as UICampainController;
                        fastSteps.steps.Add(UICController.Currentbutton);
                        fastSteps.steps.Add(UICController.QuestPopUp.Ok);
                    }
                    break;
                case LastChangeType.TOURNAMENT:
                    {
                        // The tournament screen may appear later, so the loop polls once per frame
                        // until it exists.
                        while (FindObjectOfType(typeof(UITournament)) as UITournament == null)
                        {
                            yield return null;
                        }
                        LoadingOverlay.BlackShow(true);
                        UITournament UITController = FindObjectOfType(typeof(UITournament)) as UITournament;
                        fastSteps.steps.Add(UITController.ButtonPanel.GoButton);
                    }
                    break;
                default:
                    {
                        // LastTraceId is treated as 1-based: id 3 selects content child 2 of the
                        // level list.
                        TraceContainerUI container = ScrollViewLevel.GetComponentInChildren<ScrollRect>().content.GetChild(PlayerPrefs.GetInt("LastTraceId") - 1).GetComponent<TraceContainerUI>();
                        fastSteps.steps.Add(container.playButton);
                    }
                    break;
            }
            
            for (; i < fastSteps.steps.Count; ++i)
            {
                fastSteps.steps[i].onClick.Invoke();
            }
        }
        // Clearing IsFast means Start does not replay this sequence the next time the screen
        // starts.
        fastSteps.IsFast = false; //for not repaed
        yield return null;
    }



    private void updateFuelCounter(int count = 0)
    {

        UIPanelController.UpdateFuelCounter();
    }

    private void OnEnable() //4 / каждый раз когда канвас показывается
    {
        ScrollViewType.SetActive(true);
        ScrollViewSingle.SetActive(false);
        ScrollViewLevel.SetActive(false);
        // Subscribed on each enable, as OnDisable removes it.
        ProfileData.Instance.PlayerData.OnChangeFuelCount += updateFuelCounter;

        // The league lock shows while the player level is below 4 (leagueLevelLock).
        leagueLockPanel.SetActive(ProfileData.Instance.PlayerData.PlayerLevel < leagueLevelLock);
        tournamentLevelRequired.text = string.Format(Localizator.Get("level_is_required"), 5);
    }

    private void OnDisable() //5 / каждый раз когда канвас закрывается
    {
        // Drops any pending track-purchase confirmation along with the fuel listener.
        PurchasePanel.onPurchased -= onClick_purchaceYes;

        ProfileData.Instance.PlayerData.OnChangeFuelCount -= updateFuelCounter;
    }
    #endregion

    public static void ChooseMap(int traceId, TraceContainerUI view)
    {
        if (Instance != null)
        {
            ChosenTrackId = traceId;
            ChosenTrackSceneName = view.TraceSceneName;
            Trace data = GameData.Instance.GameDataBase.GetTraceById(traceId);

            // Worked case: track 7 is not owned and costs gold, so if CheckMoney passes, the trace
            // and its view are stored and bought at once. A track with another price type waits
            // for confirmation. No fuel is spent and no scene loads on this path.
            if (!ProfileData.Instance.PlayerData.purchasedTraces.Contains(traceId))
            {
                if (Singleton<GameManager>.Instance.CheckMoney(data.PriceCount, data.MoneyType, true))
                {
                    chosenTraceData = data;
                    chosenTraceView = view;

                    if (data.MoneyType == MoneyType.Gold)
                    {
                        Instance.onClick_purchaceYes();
                    }
                    else
                    {
                        PurchasePanel.Show(Instance.onClick_purchaceYes);
                    }
                }
            }
            else
            {
                Instance.onClick_selectTrack(traceId);

                // Owned tracks cost 1 fuel per start. Loading then uses the mode and type picked
                // earlier.
                ProfileData.Instance.PlayerData.SpendFuel(1);
                Instance.startLoading(traceId, view.TraceSceneName);
            }
        }
    }

    private void startLoading(int traceId, string trackSceneName)
    {
        Trace data = GameData.Instance.GameDataBase.GetTraceById(traceId);
        Singleton<GameManager>.Instance.CurrentTraceId = traceId;
        // chosenType and chosenMode hold whatever the earlier handlers stored, or their default
        // values if none ran.
        Loader.Instance.SetType(chosenType, chosenMode, data.type);
        Loader.Instance.LoadGameScene(trackSceneName);
    }

    public void onClick_ChooseSingleMode()
    {
        ScrollViewSingle.SetActive(true);
        ScrollViewType.SetActive(false);
    }

    public void onClick_ChooseCampain()
    {
        UIPanelController.Instance._CampainPanel.gameObject.SetActive(true);
        UIPanelController.Instance.TopPanel.gameObject.SetActive(false);
    }

    public static void ChooseTournament()
    {
        // Below the league level the call returns silently and leaves the panels as they are.
        if (ProfileData.Instance.PlayerData.PlayerLevel < leagueLevelLock)
        {
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ErrorPanel.Show(ErrorType.InternetIsRequired, 0);
            // Without internet, an error is shown and the tournament is flagged inactive. The
            // panel controller below is still activated.
            TournamentController.Instance.IsActiveTournament = false;
        }
        else
        {
            TournamentController.Instance.InitializeTournament();
        }
        UIPanelController.Instance.gameObject.SetActive(true);
    }

    public void onClick_ChooseTournament()
    {
        ChooseTournament();
    }

    /// <summary>
    /// Выбор трассы.
    /// </summary>
    /// <param name="id">Id трассы.</param>
    public void onClick_selectTrack(int id)
    {
        ScrollViewLevel.SetActive(false);
        ScrollViewType.SetActive(false);
    }
    
    /// <summary>
    /// Выбор режима.
    /// </summary>
    public void onClick_selectMode(TrafficMode id)
    {
        // checkFuel always returns true here, so this guard never stops the mode choice.
        if (!checkFuel())
            return;

        switch (id)
        {
            case TrafficMode.OneDirection:
                break;
            case TrafficMode.TwoDirections:
                break;
        }
        // The switches in this handler and in onClick_selectGameType have empty cases. Only the
        // stored value and the panel changes take effect.
        chosenMode = id;

        ScrollViewLevel.SetActive(true);
        ScrollViewType.SetActive(false);
        ScrollViewSingle.SetActive(false);
    }

    public void onClick_selectGameType(GameType t)
    {
        switch (t)
        {
            case GameType.Time:
                break;
            case GameType.Endless:
                break;
            case GameType.Checkpoint:
                break;
            case GameType.Cards:
                break;
        }

        chosenType = t;
    }

    public void onClick_purchaceYes()
    {
        MapSelectionUI.Instance.PurchaceChosenTrace();
    }

    public void PurchaceChosenTrace()
    {
        // Buys only while a pending trace and view are both set, then clears them, so a second
        // confirmation does not buy again.
        if (chosenTraceData != null && chosenTraceView != null)
        {
            ProfileData.Instance.PlayerData.PurchaseTrack(chosenTraceData);
            chosenTraceView.Activate();

            chosenTraceData = null;
            chosenTraceView = null;
        }
    }

    private bool checkFuel()
    {
        return true;
    }

    /// <summary>
    /// Serializable so that the fast-step lists can be set up in the inspector.
    /// </summary>
    [Serializable]
    public class FastSteps
    {
        public bool IsFast;
        public List<Button> steps;
    }
}
