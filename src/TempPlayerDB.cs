/*
 * Gives other scripts, through a static instance, the saved quest index and the target of the
 * current quest.
 */
using Newtonsoft.Json;
using UnityEngine;
public class TempPlayerDB : MonoBehaviour
{
    [JsonIgnore]
    public static TempPlayerDB Instance;
    public int currentQuest
    {
        get { return ProfileData.Instance.PlayerData.QuestData.currentQuest; }
        // The setter also counts one quest toward the season counter.
        set { ProfileData.Instance.PlayerData.QuestData.currentQuest = value;

            ProfileData.Instance.PlayerData.QuestData.currentSeasonQuestCounter++;
        }
    }
    [JsonIgnore]
    public int CurrentConditionValue
    {
        // The target is read from the first random chain of the current league in the loaded
        // season, with currentQuest as the chain index.
        get { return TournamentManager.Instance.DB.Seasons[TournamentController.Instance.CurrentSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain[currentQuest].Condition.Value; }
    }
    void Awake()
    {
        Instance = this;
    }
}
