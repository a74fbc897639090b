/*
 * Builds the result screen after a tournament race. On Start it compares the player's score with
 * the recorded opponent's, reports the result to the server and waits for the reply. The reply
 * callback fills the result, league, slider and quest panels, advances quest progress on a win and
 * saves the profile. Three seconds later it enables the Animator. If the reply is missing or
 * reports a time exception, the screen goes straight back to the garage. The me, opponent and
 * IsWin fields are set in Initialization before any callback reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Animator))]
public class FinishTournament : MonoBehaviour
{
    /// <summary>
    /// UI references for one row of the result table; index 0 of Palletes holds the player and
    /// index 1 the opponent.
    /// </summary>
    [Serializable]
    public struct PlayerPallete
    {
        public GameObject _pallete;
        public Text Number;
        public Text Rating;
        public Text Name;
        public Text Score;
        public RawImage CarImage;
    }
    [Serializable]
    public struct TournamentPallete
    {
        public GameObject _tournamentPallete;
        public Image Cup;
        public Text RankName;
        public Text TournamentScore;
        public Text TournamentScoreName;
    }
    [Serializable]
    public struct TournamentParthnerShip
    {
        public GameObject _parthnershipTournament;
        public Text Briefing;
        public Text T_Reward;
        public Text T_Completed;
        public Image I_Reward;
    }
    [Serializable]
    public struct TournamentSlider
    {
        public CustomSlider _tournamentSlider;
        public Image CurrentCup;
        public Image NextCup;
    }
    public GameObject WinPallete;
    public GameObject DefeatPallete;
    /// <summary>
    /// Must hold at least two rows, since FinishResult and ConstructPallete read indices 0 and 1.
    /// </summary>
    public PlayerPallete[] Palletes;
    public TournamentPallete tournamentPallete;
    public TournamentSlider tournamentSlider;
    public TournamentParthnerShip tournamentParthner;
    public Button Next;
    public Button showAdvButton;
    [SerializeField]
    private GameObject lightObject;
    public Image CenterImage;
    public Sprite winPallete;
    public Sprite defeatPallete;
    /// <summary>
    /// Set in Initialization and read later by the reply callback and the panel builders.
    /// </summary>
    private T_LeaderboardScoreData me;
    private T_LeaderboardScoreData opponent;
    private bool IsWin;

    /// <summary>
    /// Hides both result pallets and the quest panel until the server reply decides which one to
    /// show.
    /// </summary>
    private void Awake()
    {
        DefeatPallete.SetActive(false);
        WinPallete.SetActive(false);
        tournamentParthner._parthnershipTournament.SetActive(false);
    }
    void Start()
    {
        Initialization();
    }
    /// <summary>
    /// Started last in onCompleteGame, so the Animator is enabled only after the reply has been
    /// processed and three more seconds have passed.
    /// </summary>
    IEnumerator AddPalletes()
    {
        yield return new WaitForSeconds(3f);
        GetComponent<Animator>().enabled = true;
    }
    /// <summary>
    /// Marks the tournament as finished, builds both score entries and reports the result; the rest
    /// of the screen is built in onCompleteGame.
    /// </summary>
    public void Initialization()
    {
        TournamentController.Instance.TournamentState = TournamentState.FINISH;

        // The player's entry takes the score of the race just run and the car in use; the
        // opponent's comes from the record stored before the race was loaded.
        me = new T_LeaderboardScoreData(ProfileData.Instance.PlayerData._PlayerName, ScoreManager.Score, ProfileData.CurrentCar.carId, ProfileData.CurrentCar.Stars);
        opponent = new T_LeaderboardScoreData(TournamentRaceManager.RecordForReading.playerName, TournamentRaceManager.RecordForReading.score, TournamentRaceManager.RecordForReading.carId, TournamentRaceManager.RecordForReading.carK);

        IsWin = CheckWin(me, opponent);

        // Both car ratings are sent with the result; onCompleteGame runs when the reply arrives.
        FirebaseController.CompleteTournamentGame(IsWin, me.CarId, me.CarRating, opponent.CarRating, onCompleteGame);
    }
    void FinishResult()
    {
        // On a win the rows keep their default layout with the player first, and only a win
        // advances quest progress.
        if (IsWin)
        {
            WinPallete.SetActive(true);
            CenterImage.sprite = winPallete;
            CompleteQuest();
        }
        else
        {
            DefeatPallete.SetActive(true);
            CenterImage.sprite = defeatPallete;
            // On a defeat the two rows trade screen positions so the player's row, still index 0,
            // appears in second place, and the place numbers are relabelled to match.
            Vector3 tempPosition = Palletes[0]._pallete.GetComponent<RectTransform>().position;
            Palletes[0]._pallete.GetComponent<RectTransform>().position = Palletes[1]._pallete.GetComponent<RectTransform>().position;
            Palletes[1]._pallete.GetComponent<RectTransform>().position = tempPosition;
            Palletes[0].Number.text = "2";
            Palletes[1].Number.text = "1";
        }
        // Icons are loaded by the car's NameId from Resources/Cars/Icons; rows are filled after
        // any swap, so their content follows the indices, not the screen positions.
        Sprite myPicture = Resources.Load<Sprite>("Cars/Icons/" + GameData.Instance.GameDataBase.GetCarById(ProfileData.CurrentCar.carId).NameId);
        Sprite opponentPicture = Resources.Load<Sprite>("Cars/Icons/" + GameData.Instance.GameDataBase.GetCarById(opponent.CarId).NameId);
        Palletes[0] = ConstructPallete(0, me, myPicture.texture);
        Palletes[1] = ConstructPallete(1, opponent, opponentPicture.texture);
    }
    /// <summary>
    /// Runs only while a quest is in progress. The target comes from TempPlayerDB, and subQuest
    /// grows by one per call while below it. Example: target 3 and subQuest 2 become 3, which
    /// equals the target, so the quest reward is paid and the season counter rises.
    /// </summary>
    public void CompleteQuest()
    {
        if (TournamentQuestController.Instance.State == QuestState.QUEST_IN_PROGRESS)
        {
            int questValue = TempPlayerDB.Instance.CurrentConditionValue;
            if (questValue > ProfileData.Instance.PlayerData.QuestData.subQuest)
            {
                ProfileData.Instance.PlayerData.QuestData.subQuest++;
            }

            if (questValue == ProfileData.Instance.PlayerData.QuestData.subQuest)
            {
                TournamentQuestController.Instance.IsQuestRewardPopupAdd = true;
                TournamentQuestController.Instance.CurrentQuest.Reward[0].TakeReward(MoneySource.Unknown);
                ProfileData.Instance.PlayerData.QuestData.currentSeasonQuestCounter++;
                // Each entry of SeasonRewardsCounts is a threshold stored as text. When the season
                // counter equals one whose flag is still false, the flag is set so that reward is
                // paid once, the quest popup is replaced, and non-chest rewards record their index
                // for the season popup.
                for (var i = 0; i < TournamentManager.Instance.SeasonRewardsCounts.Length; i++)
                {
                    if (ProfileData.Instance.PlayerData.QuestData.currentSeasonQuestCounter == int.Parse(TournamentManager.Instance.SeasonRewardsCounts[i]) && ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete[i] == false)
                    {
                        {
                            ProfileData.Instance.PlayerData.QuestData.IsSeasonQuestComplete[i] = true;
                            TournamentQuestController.Instance.IsQuestRewardPopupAdd = false;
                            if (TournamentManager.Instance.SeasonRewards[i].Type != GiftType.Chest)
                            {
                                TournamentQuestController.Instance.IsSeasonRewardPopupAdd = new Dictionary<bool, int>(1);
                                TournamentQuestController.Instance.IsSeasonRewardPopupAdd.Add(true, i);
                            }
                            TournamentManager.Instance.SeasonRewards[i].TakeReward(MoneySource.Unknown);
                        }
                    }
                }

                // On the last quest of the chain the quests wait for a refresh; otherwise the next
                // quest waits for its delay.
                if (TournamentQuestController.Instance.CurrentChain.QuestChain.Length - 1 == TournamentQuestController.Instance.QuestData.currentQuest)
                {
                    TournamentQuestController.Instance.State = QuestState.QUESTS_IS_REFRESH;
                }
                else
                {
                    TournamentQuestController.Instance.State = QuestState.QUEST_IN_DELAY;
                }
            }
        }

        // The profile is saved on every call, also when no progress was made.
        JsonManager.Serialize(true);
    }

    /// <summary>
    /// Shows the quest panel unless the current quest is already finished and waiting for a delay
    /// or a refresh.
    /// </summary>
    public void ActiveParthnerPallete()
    {
        tournamentParthner._parthnershipTournament.SetActive(true);
        if (TournamentQuestController.Instance.State == QuestState.QUEST_IN_DELAY || TournamentQuestController.Instance.State == QuestState.QUESTS_IS_REFRESH)
        {
            tournamentParthner._parthnershipTournament.SetActive(false);
        }
    }

    private void onCompleteGame(TournamentCompleteGameResponse response)
    {
        // A missing reply or a time exception skips all panels and returns to the garage.
        if (response == null || response.status == "time_exception")
        {
            Debug.LogError("Something goes wrong");
            onClick_Next();
            return;
        }
        else
        {
            // The stored league is clamped to 1..10, while the cup and slider below use
            // response.league as received.
            TournamentController.Instance.CurrentLeague = Mathf.Clamp(response.league, 1, 10);
            TournamentController.Instance.TournamentScore = response.score;
            Debug.Log($"Complete tournamet track response: status={response.status} league={response.league} score={response.score} from {response.bottomScoreBorder} to {response.topScoreBorder}");

            // FinishResult runs after the score is stored, and the pallete is built before the
            // slider because ConstructSlider copies the cup sprite that ConstructTournamentPallete
            // set.
            FinishResult();

            tournamentPallete = ConstructTournamentPallete(response.league);

            tournamentSlider = ConstructSlider(response);
            Debug.Log(TournamentManager.Instance.DB.Seasons.Length + ": SeasonLength");
            Debug.Log(TournamentController.Instance.leagueIndex + ": CurrentLeague - 1");
            Debug.Log(TournamentManager.Instance.DB.Seasons[0].League.Length + ": LeagueLength");
            Debug.Log(TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain.Length + ": QuestChainLength");
            Debug.Log(ProfileData.Instance.PlayerData.QuestData.currentQuest + ": currentCuest");
            // Quest panel data comes from the first random chain of the current league in the
            // loaded season, at the saved quest index.
            TournamentQuest Quest = TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain[ProfileData.Instance.PlayerData.QuestData.currentQuest];
            tournamentParthner.I_Reward.sprite = Quest.Reward[0].GetHighQualityIcon();
            tournamentParthner.T_Reward.text = Quest.Reward[0].Value.ToString();
            tournamentParthner.T_Completed.text = string.Format(Localizator.Get("season_quest_count_to_goal"), ProfileData.Instance.PlayerData.QuestData.subQuest, TempPlayerDB.Instance.CurrentConditionValue);
            tournamentParthner.Briefing.text = string.Format(Localizator.Get("quest_goal"), TempPlayerDB.Instance.CurrentConditionValue);
            Next.onClick.AddListener(onClick_Next);
            ProfileData.Instance.OnFinishTrack();
            // If the rent of the current car is not enabled, the initial car is set back to the
            // first car id of the game database.
            if(!ProfileData.Instance.GetCurrentRentData().IsEnabled)
            {
                GameManager.Instance.SetInitCar(GameData.Instance.GameDataBase.FirstCarId);
            }
            // Saved again after OnFinishTrack and the car reset, then the delayed animation
            // starts.
            JsonManager.Serialize(true);
            StartCoroutine(AddPalletes());
        }
    }
    public void onClick_Next()
    {
        Loader.Instance.LoadGarage();
    }

    /// <summary>
    /// Copies the row struct; its fields are scene references, so the text and texture changes
    /// reach the shown row even before the copy is stored back.
    /// </summary>
    PlayerPallete ConstructPallete(int index, T_LeaderboardScoreData leader, Texture tex)
    {
        PlayerPallete playerPallete = Palletes[index];
        playerPallete.Name.text = leader.Username;
        playerPallete.Score.text = leader.Score.ToString();
        playerPallete.Rating.text = leader.CarRating.ToString();
        playerPallete.CarImage.texture = tex;
        return playerPallete;
    }
    /// <summary>
    /// A tie counts as a win: only a strictly lower score than the opponent's loses.
    /// </summary>
    bool CheckWin(T_LeaderboardScoreData me, T_LeaderboardScoreData opponent)
    {
        if (me.Score < opponent.Score)
            return false;
        else
            return true;
    }
    /// <summary>
    /// Reads TournamentScore, so it relies on onCompleteGame storing the reply score first; the
    /// score text gets one color for a win and another for a defeat.
    /// </summary>
    TournamentPallete ConstructTournamentPallete(int league)
    {
        TournamentPallete tPallete = tournamentPallete;
        tPallete.Cup.sprite = TournamentController.Instance.AddCup(league);
        tPallete.RankName.text = Localizator.Get(TournamentController.Instance.GetTextLeague(league));
        tPallete.TournamentScore.text = TournamentController.Instance.TournamentScore.ToString();
        tPallete.TournamentScore.color = (IsWin) ? ColorConverter.HexToColor("008BFFFF") : ColorConverter.HexToColor("FF3232FF");
        Debug.Log(TournamentController.Instance.TournamentScore);
        return tPallete;
    }
    /// <summary>
    /// The slider spans the league's score borders and shows the earlier score plus the gain as a
    /// sub-value. Example: borders 1000 to 1500, score 1200 and addedScore 50 give value 1150 and
    /// SubValue 50, with 50 shown in both text labels.
    /// </summary>
    TournamentSlider ConstructSlider(TournamentCompleteGameResponse response)
    {
        TournamentSlider tSlider = tournamentSlider;
        tSlider._tournamentSlider.maxValue = tSlider._tournamentSlider.SubValueMax = response.topScoreBorder;
        tSlider._tournamentSlider.minValue = response.bottomScoreBorder;
        tSlider._tournamentSlider.value = response.score - response.addedScore;
        tSlider._tournamentSlider.SubValue = response.addedScore;
        tSlider._tournamentSlider.BlueTextValue.text = tSlider._tournamentSlider.RedTextValue.text = response.addedScore.ToString();
        tournamentSlider.CurrentCup.sprite = tournamentPallete.Cup.sprite;
        // A next-league cup is shown for leagues below 13; from league 13 on the slider is hidden.
        if (response.league < 13)
        {
            tournamentSlider.NextCup.sprite = TournamentController.Instance.AddCup(response.league + 1);
        }
        else
        {
            tournamentSlider._tournamentSlider.gameObject.SetActive(false);
        }

        return tSlider;
    }
}
