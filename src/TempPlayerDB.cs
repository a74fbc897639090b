using Newtonsoft.Json;
using UnityEngine;
public class TempPlayerDB : MonoBehaviour
{
    [JsonIgnore]
    public static TempPlayerDB Instance;
    public int currentQuest
    {
        get { return ProfileData.Instance.PlayerData.QuestData.currentQuest; }
        // The setter also adds the assigned value to the season counter, so setting 3 adds 3 and
        // not 1.
        set { ProfileData.Instance.PlayerData.QuestData.currentQuest = value;

            ProfileData.Instance.PlayerData.QuestData.currentSeasonQuestCounter += value;
        }
    }
    [JsonIgnore]
    public int CurrentConditionValue
    {
        // Reads the condition of the current quest in the first random chain of the player's
        // league in the loaded season.
        get { return TournamentManager.Instance.DB.Seasons[TournamentController.Instance.CurrentSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain[currentQuest].Condition.Value; }
    }
    void Awake()
    {
        Instance = this;
    }
}
