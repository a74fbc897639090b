/*
 * Defines plain data types that are filled from JSON elsewhere, mostly server responses.
 * UserDynamicData grants a bundle of rewards once, using a PlayerPrefs key made from its id to
 * remember that they were taken. TournamentLeaderboards holds ten league score arrays and maps a
 * league number to its reward array. From league10 it derives top1, top10, top50 and
 * league10_bottom slices, which are cached after the first computation. WeekendOffer computes its
 * remaining time from an endTime that is not read from JSON.
 */
using System;

using UnityEngine;

using Newtonsoft.Json;

public class UserDynamicData
{
    public int id;
    public Reward[] Rewards;

    /// <summary>
    /// Checks only whether the key exists. The stored value "taken" is never read.
    /// </summary>
    public bool IsAlreadyTaken() => PlayerPrefs.HasKey("user_dynamic_data_" + id);

    /// <summary>
    /// Does not check IsAlreadyTaken itself, so callers must check first to avoid granting twice.
    /// When Rewards is null, nothing is granted and the taken key is not written.
    /// </summary>
    public void ApplyData()
    {
        if (Rewards != null)
        {
            foreach (Reward reward in Rewards)
            {
                reward.TakeReward(MoneySource.Unknown);
            }

            PlayerPrefs.SetString("user_dynamic_data_" + id, "taken");
        }      
    }
}

[Serializable]
public class BaseResponse
{
    public string status;

    /// <summary>
    /// Exact, case-sensitive comparison: any status other than "success", including null, counts as
    /// failure.
    /// </summary>
    public bool Success => status == "success";
}
[Serializable]
public class SwitchContractResponse: BaseResponse
{
    public ContractData newContract;
}

[Serializable]
public class TournamentCompleteGameResponse
{
    public string status;
    public int score;
    public int bottomScoreBorder;
    public int topScoreBorder;
    public int league;
    public long startTournamentTime;
    public int currentSeason;
    public int addedScore;
}

[Serializable]
public class TournamentLeaderboards
{
    public T_LeaderboardScoreData[] league1;
    public T_LeaderboardScoreData[] league2;
    public T_LeaderboardScoreData[] league3;
    public T_LeaderboardScoreData[] league4;
    public T_LeaderboardScoreData[] league5;
    public T_LeaderboardScoreData[] league6;
    public T_LeaderboardScoreData[] league7;
    public T_LeaderboardScoreData[] league8;
    public T_LeaderboardScoreData[] league9;
    public T_LeaderboardScoreData[] league10;
    public TournamentCounters counters;
    public TournamentRewards rewards;

    /// <summary>
    /// Leagues 1–10 map to their own reward arrays, 11 to top50, 12 to top10 and 13 to top1. Any
    /// other number returns null.
    /// </summary>
    public Reward[] GetLeagueRewards(int league)
    {
        switch (league)
        {
            case 1:
                return rewards.league1;
            case 2:
                return rewards.league2;
            case 3:
                return rewards.league3;
            case 4:
                return rewards.league4;
            case 5:
                return rewards.league5;
            case 6:
                return rewards.league6;
            case 7:
                return rewards.league7;
            case 8:
                return rewards.league8;
            case 9:
                return rewards.league9;
            case 10:
                return rewards.league10;
            case 11:
                return rewards.top50;
            case 12:
                return rewards.top10;
            case 13:
                return rewards.top1;
        }
        return null;
    }

    /// <summary>
    /// The last element of league10, wrapped in a one-element array, or null when league10 is null
    /// or empty.
    /// </summary>
    [JsonIgnore]
    public T_LeaderboardScoreData[] top1
    {
        get
        {
            if (league10 != null && league10.Length > 0)
            {
                return new T_LeaderboardScoreData[] { league10[league10.Length - 1] };
            }
            return null;
        }
    }

    [JsonIgnore]
    T_LeaderboardScoreData[] top10Cached;
    [JsonIgnore]
    public T_LeaderboardScoreData[] top10
    {
        // Built once and then cached, so later changes to league10 are not reflected. A null or
        // empty league10 returns null without caching.
        get
        {
            if (top10Cached != null)
                return top10Cached;
            if (league10 != null && league10.Length > 0)
            {
                // Takes up to nine entries just before the last one, keeping their order. Example:
                // with 15 entries, the size is 9, and positions 8..0 receive league10[13..5]. With
                // one entry, the result is an empty array.
                top10Cached = new T_LeaderboardScoreData
                    [league10.Length - 1 < 9 ?
                    Mathf.Clamp(league10.Length - 1, 0, 9) :
                    9];

                for (int i = 0; i < top10Cached.Length; i++)
                {
                    top10Cached[top10Cached.Length - 1 - i] = league10[league10.Length - 2 - i];
                }
            }
            return top10Cached;
        }
    }

    [JsonIgnore]
    T_LeaderboardScoreData[] top50Cached;
    [JsonIgnore]
    public T_LeaderboardScoreData[] top50
    {
        get
        {
            if (top50Cached != null)
                return top50Cached;
            if (league10 != null && league10.Length > 0)
            {
                // Takes up to ten entries ending at index Length−11, in order. Example: with 15
                // entries, the size is clamp(4) = 4, giving league10[1..4]. With 30 entries, the
                // size is 10, giving league10[10..19].
                top50Cached = new T_LeaderboardScoreData
                    [league10.Length - 11 < 10 ?
                    Mathf.Clamp(league10.Length - 11, 0, 10) :
                    10];

                for (int i = 0; i < top50Cached.Length; i++)
                {
                    top50Cached[top50Cached.Length - 1 - i] = league10[league10.Length - 11 - i];
                }
            }
            return top50Cached;
        }
    }

    [JsonIgnore]
    T_LeaderboardScoreData[] league10_bottomCached;
    [JsonIgnore]
    public T_LeaderboardScoreData[] league10_bottom
    {
        get
        {
            if (league10_bottomCached != null)
                return league10_bottomCached;
            if (league10 != null && league10.Length > 0)
            {
                // Takes up to ten entries ending at index Length−50, in order. Example: with 55
                // entries, the size is 5, giving league10[1..5]. With 50 or fewer entries, the
                // result is empty.
                league10_bottomCached = new T_LeaderboardScoreData
                    [league10.Length - 50 < 10 ?
                    Mathf.Clamp(league10.Length - 50, 0, 10) :
                    10];

                for (int i = 0; i < league10_bottomCached.Length; i++)
                {
                    league10_bottomCached[league10_bottomCached.Length - 1 - i] = league10[league10.Length - 50 - i];
                }
            }
            return league10_bottomCached;
        }
    }

    [Serializable]
    public class TournamentCounters
    {
        public int l1;
        public int l2;
        public int l3;
        public int l4;
        public int l5;
        public int l6;
        public int l7;
        public int l8;
        public int l9;
        public int l10;
    }


    [Serializable]
    public class TournamentRewards
    {
        public Reward[] league1;
        public Reward[] league2;
        public Reward[] league3;
        public Reward[] league4;
        public Reward[] league5;
        public Reward[] league6;
        public Reward[] league7;
        public Reward[] league8;
        public Reward[] league9;
        public Reward[] league10;
        public Reward[] top50;
        public Reward[] top10;
        public Reward[] top1;
    }
}

[Serializable]
public class WeekendOffer
{
    public int weekId;
    public Reward[] rewards;
    public double remainingTime;
    public string offerId;
    /// <summary>
    /// Not deserialized, so it stays DateTime.MinValue until code sets it.
    /// </summary>
    [JsonIgnore]
    public DateTime endTime;

    /// <summary>
    /// Uses local time and goes negative once endTime has passed.
    /// </summary>
    public TimeSpan GetRemainingTime() => endTime - DateTime.Now;
}

[Serializable]
public class SaveTrackResponse
{
    public string status;
}
