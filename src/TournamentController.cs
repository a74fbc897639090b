/*
 * Loads tournament state from the server, fills the tournament panel and starts tournament races.
 * InitializeTournament shows the loading overlay and requests data, and GetTournamentData handles
 * the reply. It resets quest data when the season changed, stores league and score, sets the
 * season window and refreshes quests and panel texts. OnClick_Go spends fuel and requests an
 * opponent record, which onLoadRecord stores before loading the race track. Other scripts reach it
 * through the static Instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

public enum TournamentState
{
    MAIN,
    QUEST,
    SHOP,
    PODIUM,
    FINISH,
    LEADERBOARD,
    PARTHNERSHIP
}

public class TournamentController : MonoBehaviour
{
    public TournamentState TournamentState;
    public static TournamentController Instance;
    public bool IsActiveTournament = false;
    private DateTime dateTime;
    private DateTime StartSeasonTime;
    private DateTime EndSeasonTime;
    /// <summary>
    /// Stored league number, clamped to 1..10 wherever a reply sets it; leagueIndex turns it into a
    /// zero-based array index.
    /// </summary>
    private int currentLeague;
    private int tournamentScore;

    [HideInInspector]
    public UITournament PanelTournament;
    public UIParthnership PanelParthnership;
    private int rewardCount = 1;
    public int CurrentSeason
    {
        get { return TournamentManager.Instance.DB.LoadedSeason; }
    }
    public int CurrentLeague { get { return currentLeague; } set { currentLeague = value; } }
    /// <summary>
    /// Example: league 3 gives index 2 into the season's League array.
    /// </summary>
    public int leagueIndex { get { return CurrentLeague - 1; } }
    public int RewardCount { get { return rewardCount; } set { rewardCount = value; } }
    public int TournamentScore { get { return tournamentScore; } set { tournamentScore = value; } }

    void Awake()
    {
        Instance = this;
    }
    private void Start()
    {
        Debug.Log(TournamentManager.Instance.endTime + ": EndTime");
        // A loaded season without a reward map gets a single default entry under the key "3".
        if (TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].SeasonQuestReward == null)
        {
            TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].SeasonQuestReward = new Dictionary<string, Reward>();
            TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].SeasonQuestReward.Add("3", new Reward());
        }
    }
    /// <summary>
    /// Makes sure the season flags exist and a quest state of NONE becomes in progress before
    /// asking the server; the overlay is hidden again in GetTournamentData.
    /// </summary>
    public void InitializeTournament()
    {
        LoadingOverlay.Show();
        if (ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete == null)
        {
            ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete = new bool[4];
        }
        if(TournamentQuestController.Instance.State == QuestState.NONE)
        {
            TournamentQuestController.Instance.State = QuestState.QUEST_IN_PROGRESS;
        }
        FirebaseController.GetTournamentData(GetTournamentData);
    }
    public string GetTextLeague(int league)
    {
        string[] leagueString = new string[] { "league_1", "league_2", "league_3", "league_4", "league_5", "league_6", "league_7", "league_8", "league_9", "league_10", "league_11", "league_12", "league_13" };
        // Expects league 1..13; the value maps to index league-1, and a value outside shows the
        // nearest league.
        return Localizator.Get(leagueString[Mathf.Clamp(league, 1, leagueString.Length)-1]);
    }
    /// <summary>
    /// Loads the sprite Tournament/League followed by the number, for example Tournament/League3
    /// for league 3.
    /// </summary>
    public Sprite AddCup(int currentLeague)
    {
        return Resources.Load<Sprite>("Tournament/League" + (currentLeague));
    }
    /// <summary>
    /// One fuel is spent per race; without fuel the fuel panel opens instead. On success the quest
    /// coroutines stop and LastTraceType is stored as the league race type.
    /// </summary>
    public void OnClick_Go()
    {
        if (ProfileData.Instance.PlayerData.SpendFuel(1))
        {
            TournamentQuestController.Instance.StopAllCoroutines();
            LoadingOverlay.Show();
            FirebaseController.RequestTournamentTrack(onLoadRecord);
            PlayerPrefs.SetInt("LastTraceType", (int)EnumGame.League);
        }
        else
        {
            FuelPanel.Show();
        }
    }
    void onLoadRecord(RaceRecord record)
    {
        LoadingOverlay.Hide();
        if (record != null)
        {
            // Random.Range with int bounds excludes the maximum, so any purchased track can be
            // picked; the record takes that track and its type before being stored for the result
            // screen to read as the opponent.
            int randomTrackIdx = UnityEngine.Random.Range(0, ProfileData.Instance.PlayerData.purchasedTraces.Count);
            int trackId = ProfileData.Instance.PlayerData.purchasedTraces[randomTrackIdx];
            record.trackId = trackId;
            record.trackType = GameData.Instance.GameDataBase.GetTraceById(trackId).type;
            TournamentRaceManager.RecordForReading = record;

            League league = TournamentManager.Instance.DB.Seasons[CurrentSeason].League[leagueIndex];
            
            GameManager.Instance.SetTypePlay(TypePlay.FREE_DRIFT);
            Loader.Instance.loadTournamentTrack(record);
        }
        else
        {
            ErrorPanel.Show(ErrorType.InternetIsRequired);
        }
    }

    /// <summary>
    /// Same flow for a GameRecord, which is deserialized and handed to GameRecorder instead.
    /// </summary>
    void onLoadRecord(GameRecord record)
    {
        LoadingOverlay.Hide();
        if (record != null)
        {
            record.OnAfterDeserialize();
            GameRecorder.SetRecordForReading(record);

            League league = TournamentManager.Instance.DB.Seasons[CurrentSeason].League[leagueIndex];

            GameManager.Instance.SetTypePlay(TypePlay.FREE_DRIFT);
            Loader.Instance.loadTournamentTrack(record);
        }
        else
        {
            ErrorPanel.Show(ErrorType.InternetIsRequired);
        }
    }
    /// <summary>
    /// Shows the time left until the next day by server time, as a TimeSpan formatted into the
    /// localized text.
    /// </summary>
    public void ParthnerShipUpdateQuests()
    {
        DateTime nextDay = NetworkTime.FromTimestamp(NetworkTime.GetNextDay());
        DateTime serverDateTime = NetworkTime.FromTimestamp(NetworkTime.NowCached);
        PanelParthnership.T_DailyStatus.PanelTimer.text = string.Format(Localizator.Get("season_update_after"), nextDay - serverDateTime);
    }
    /// <summary>
    /// Shows the days and hours left until the season end; without an instance it returns an empty
    /// string.
    /// </summary>
    public static string GetEndSeasonTime()
    {
        if (Instance != null)
        {
            DateTime today = NetworkTime.FromTimestamp(NetworkTime.NowCached);

            DateTime date = NetworkTime.FromTimestamp(TournamentManager.Instance.endTime);
            TimeSpan time = date - today;

            return string.Format(Localizator.Get("season_end_timer"), time.Days, time.Hours);
        }
        else return string.Empty;
    }

    public void GetTournamentData(TournamentCompleteGameResponse gameResponse)
    {
        LoadingOverlay.Hide();
        if (gameResponse != null)
        {
            // A not_logged_in reply shows a login error and a null reply an internet error; both
            // clear the tournament panel reference.
            if (gameResponse.status == "not_logged_in")
            {
                ErrorPanel.Show(ErrorType.LoginIsRequired);
                UIPanelController.Instance._TournamentPanel = null;
            }
            else
            {
                // A season number different from the saved one replaces all quest progress with
                // fresh data for the new season.
                if (!Equals(ProfileData.Instance.PlayerData.QuestData.CurrentSeason, gameResponse.currentSeason))
                {
                    ProfileData.Instance.PlayerData.QuestData = new TournamentQuestData();
                    ProfileData.Instance.PlayerData.QuestData.CurrentSeason = gameResponse.currentSeason;
                }
                Debug.Log(gameResponse.league + " :league");
                Debug.Log(gameResponse.score + " :score");
                CurrentLeague = Mathf.Clamp(gameResponse.league, 1, 10);
                TournamentScore = gameResponse.score;
                UIPanelController.Instance._TournamentPanel.gameObject.SetActive(true);

                UITournament uit = UIPanelController.Instance._TournamentPanel.GetComponent<UITournament>();
                UIPanelController.Instance.NextCar.onClick.AddListener(uit.UpdateStats);
                UIPanelController.Instance.PrevCar.onClick.AddListener(uit.UpdateStats);

                TournamentManager.Instance.startTime = gameResponse.startTournamentTime;
                // The season ends 604800 seconds, seven days, after its start time.
                TournamentManager.Instance.endTime = TournamentManager.Instance.startTime + 604800;
                Debug.Log(TournamentManager.Instance.startTime + ": StartTime");
                TournamentState = TournamentState.MAIN;
                PanelTournament.LeaguePanel.LeagueScore.text = gameResponse.score.ToString();
                // The season number is shown one higher than the reply value, so season 0 appears
                // as 1.
                PanelTournament.SeasonPanel.SeasonText.text = string.Format(Localizator.Get("season_number"), gameResponse.currentSeason + 1) + ": " + Localizator.Get("season_name");
                PanelTournament.SeasonPanel.SeasonTimer.text = GetEndSeasonTime();
                PanelTournament.LeaguePanel.CupImage.sprite = AddCup(gameResponse.league);
                PanelTournament.LeaguePanel.LeagueText.text = GetTextLeague(gameResponse.league);

                // A new quest chain is built when due, otherwise the current day is recalculated;
                // the daily quest timer is checked in both cases.
                if (TournamentQuestController.Instance.IsNewQuests())
                {
                    TournamentQuestController.Instance.UpdateChainQuests();
                }
                else
                {
                    TournamentQuestController.Instance.CalculateCurrentDay();
                }
                TournamentQuestController.Instance.CheckDailyQuestTimer();
                PanelTournament.UpdateStats();
                // The Go listener is removed first so that a repeated call keeps one; each call adds
                // one more listener to the car buttons.
                PanelTournament.ButtonPanel.GoButton.onClick.RemoveListener(OnClick_Go);
                PanelTournament.ButtonPanel.GoButton.onClick.AddListener(OnClick_Go);
                IsActiveTournament = true;
            }
        }
        else
        {
            ErrorPanel.Show(ErrorType.InternetIsRequired);
            UIPanelController.Instance._TournamentPanel = null;
        }
    }
}
