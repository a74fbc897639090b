/*
 * Holds the tournament database and the server's tournament data as a scene singleton, and formats
 * the time left in the season. Awake copies the first season's quest rewards into two parallel
 * four-element arrays. GetTournamentData later sets a seven-day season window starting at the
 * server start time. GetEndSeasonTime reads that window through the static Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TournamentManager : MonoBehaviour
{
    public static TournamentManager Instance;

    public TempTournamentDB DB;
    public TournamentCompleteGameResponse DataOnServer;
    
    public long startTime;
    public long endTime;
    public Reward[] SeasonRewards;
    public string[] SeasonRewardsCounts ;

    private void Awake()
    {
        Instance = this;
        JsonManager.DeserializeTournamentData();
        var index = 0;
        SeasonRewards = new Reward[4];
        SeasonRewardsCounts = new string[4];
        // Keys and rewards are stored at the same index, in the dictionary's enumeration order.
        // More than four keys would run past the arrays and throw.
        foreach (var counter in DB.Seasons[0].SeasonQuestReward.Keys)
        {
            Debug.Log(counter);
            SeasonRewards[index] = DB.Seasons[0].SeasonQuestReward[counter];
            SeasonRewardsCounts[index] = counter;
            index++;
        }
    }

    public void GetTournamentData(TournamentCompleteGameResponse gameResponse) {
        DataOnServer = gameResponse;
        startTime = gameResponse.startTournamentTime;
        // Seven days in seconds, 7*24*3600 = 604800, added to the start timestamp.
        endTime = startTime + 7*24*3600;
    }

    public static string GetEndSeasonTime() {
        if(Instance != null) {
            var now = NetworkTime.FromTimestamp(NetworkTime.NowCached);
            var endTime = NetworkTime.FromTimestamp(Instance.endTime);
		    TimeSpan diff = endTime - now;

            // Returns empty once the end has passed. With days left it uses the localized
            // season_end_timer format with days and hours. Otherwise it uses hh:mm:ss, so 2 h 5 m
            // 9 s gives "02:05:09".
            if (diff.TotalSeconds > 0) {
                if(diff.Days > 0) {
                    return string.Format(Localizator.Get("season_end_timer"), diff.Days, diff.Hours);
                }
                else {
                    return string.Format("{0:00}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds);
                }
            }
            else {
                return string.Empty;
            }
        }
        else {
            return string.Empty;
        }
    }
}

[Serializable]
public class TempTournamentDB
{
    public string NameTournament;
    public int LoadedSeason;
    public Season[] Seasons;
}

[Serializable]
public class Season
{
    public string SeasonID;
    /// <summary>
    /// RewardSeason parses these keys as integers and matches them against the player's season
    /// quest counter.
    /// </summary>
    public Dictionary<string, Reward> SeasonQuestReward;
    public int maxSeasonCounterQuest;
    public League[] League;
    public long StartTimeSeason = 1512432000;
}

[Serializable]
public class League
{
    public string LeagueID;
    public TournamentRandomChain[] RandomQuestChain;
    public Price PriceOfRefreshQuests;

    /// <summary>
    /// Runtime-only league fields, skipped by Newtonsoft when reading or writing JSON.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int MaxScoreLeague;
    [Newtonsoft.Json.JsonIgnore]
    public T_LeaderboardScoreData me;
    [Newtonsoft.Json.JsonIgnore]
    public List<T_LeaderboardScoreData> rowsOpponents;
}

[Serializable]
public class T_LeaderboardScoreData
{
    public T_LeaderboardScoreData(string username, int score, int carId, float carRating)
    {
        Username = username;
        Score = score;
        CarId = carId;
        CarRating = carRating;
    }

    public string Username;
    public int Score;
    public int CarId;
    public float CarRating;
    public string playerId;
}

[Serializable]
public class Condition
{
    public Condition(ConditionType type, int subType, int value)
    {
        Type = type;
        SubType = subType;
        Value = value;
    }

    public ConditionType Type;
    public int SubType;
    public int Value;
}

[Serializable]
public class TournamentQuest
{
    public string Briefing;
    public Reward[] Reward;
    public Condition Condition;
    public Price PriceOfAccess;
    public long TimeToAccess;
}

[Serializable]
public class TournamentRandomChain
{
    public TournamentQuest[] QuestChain;
}
