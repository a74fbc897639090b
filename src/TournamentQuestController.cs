/*
 * Drives the daily tournament quest cycle: a four-hour delay between quests and a daily refresh
 * that restarts the chain. Quest state, deadlines and progress live in the player's QuestData
 * profile, and changes are saved with JsonManager.Serialize. Stored deadlines are turned into
 * TimeSpans against network time. TimeCoroutine then counts them down one second at a time and, at
 * zero, calls UpdateQuest or UpdateChainQuests. Those reset progress and refresh any open
 * tournament UI, while QuestTimer supplies the "deadline reached" comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TournamentQuestController : MonoBehaviour
{
    public static TournamentQuestController Instance;
    public bool IsCompleteQuest { get; private set; }
    public bool IsLastQuest { get; private set; }
    public bool IsLastSeasonQuest { get; private set; }
    public bool IsDayTimerRefreshed { get; private set; }
    public bool IsTimerDelayed { get; private set; }
    public bool IsDayTimerActived;
    public bool IsQuestRewardPopupAdd;
    public Dictionary<bool, int> IsSeasonRewardPopupAdd;
    public bool[] IsRewardHeaderQuestAdd;

    public QuestState State
    {
        get
        {
            return ProfileData.Instance.PlayerData.QuestData.currentState;
        }
        set
        {
            ProfileData.Instance.PlayerData.QuestData.currentState = value;
        }
    }
    
    /// <summary>
    /// A stored NextQuestTime of 0 means no quest delay is running. Setting true arms a 14400 s
    /// (four-hour) delay from current network time and precomputes TimeToNextQuest. Setting false
    /// clears it, and both cases save the profile.
    /// </summary>
    public bool IsQuestTimerActived
    {
        get
        {
            Debug.Log("NextQuestTime > 0" + (ProfileData.Instance.PlayerData.QuestData.NextQuestTime > 0));
            return ProfileData.Instance.PlayerData.QuestData.NextQuestTime > 0;
        }
        set
        {
            if (value)
            {
                var now = NetworkTime.FromTimestamp(NetworkTime.GetCurrent(true));
                ProfileData.Instance.PlayerData.QuestData.NextQuestTime = NetworkTime.GetCurrent(true) + 14400;
                TimeToNextQuest = NetworkTime.FromTimestamp(ProfileData.Instance.PlayerData.QuestData.NextQuestTime) - now;
                
                JsonManager.Serialize(true);
            }
            else
            {
                ProfileData.Instance.PlayerData.QuestData.NextQuestTime = 0;
                JsonManager.Serialize(true);
            }   
        }
    }

    /// <summary>
    /// Always the first random chain of the league chosen by TournamentController.leagueIndex in
    /// the loaded season. CurrentQuest indexes that chain by the saved currentQuest.
    /// </summary>
    public TournamentRandomChain CurrentChain => TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League[TournamentController.Instance.leagueIndex].RandomQuestChain[0];

    public TournamentQuest CurrentQuest =>
            TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].League
                [TournamentController.Instance.leagueIndex].RandomQuestChain[0].QuestChain[
                    ProfileData.Instance.PlayerData.QuestData.currentQuest];
    
    /// <summary>
    /// Acts only in the QUEST_IN_DELAY state, and then returns true. If the saved deadline has
    /// passed, it moves to the next quest at once; if time is left, it counts that time down. With
    /// no deadline, it arms a fresh four-hour delay and counts it down.
    /// </summary>
    public bool CheckDailyQuestTimer()
    {
        if (State == QuestState.QUEST_IN_DELAY)
        {
            if (IsQuestTimerActived)
            {
                var endQuestTimer = NetworkTime.FromTimestamp(ProfileData.Instance.PlayerData.QuestData.NextQuestTime);
                var now = NetworkTime.FromTimestamp(NetworkTime.NowCached);

                TimeToNextQuest = endQuestTimer - now;
                if (NextQuestInspector(State))
                {
                    UpdateQuest();
                }
                else
                {
                    QuestRoutine = StartCoroutine(TimeCoroutine(State));
                }
            }
            else
            {
                IsQuestTimerActived = true;
                QuestRoutine = StartCoroutine(TimeCoroutine(State));
            }
            return true;
        }
        return false;
    }

    public void CalculateNextDay()
    {
        // Schedules the next chain refresh at NetworkTime.GetNextDay and drops any pending quest
        // delay before starting the day countdown.
        ProfileData.Instance.PlayerData.QuestData.NextChainTime = NetworkTime.GetNextDay();
        ProfileData.Instance.PlayerData.QuestData.NextQuestTime = 0;
        var endDayTimer = NetworkTime.FromTimestamp(NetworkTime.GetNextDay());
        var now = NetworkTime.FromTimestamp(NetworkTime.NowCached);
            
        TimeToNextDay = endDayTimer - now;
        ChainQuestRoutine = StartCoroutine(TimeCoroutine(QuestState.QUESTS_IS_REFRESH));
    }

    public void CalculateCurrentDay()
    {
        // Resumes the day countdown from the saved NextChainTime, e.g. after a restart, without
        // moving the deadline.
        var nextDayTimer = NetworkTime.FromTimestamp(ProfileData.Instance.PlayerData.QuestData.NextChainTime);
        var now = NetworkTime.FromTimestamp(NetworkTime.NowCached);

        TimeToNextDay = nextDayTimer - now;
        ChainQuestRoutine = StartCoroutine(TimeCoroutine(QuestState.QUESTS_IS_REFRESH));
    }

    public bool IsNewQuests()
    {
        // A NextChainTime of 0 means no refresh was ever scheduled, which counts as new quests
        // being due.
        if (ProfileData.Instance.PlayerData.QuestData.NextChainTime == 0) return true;
        var dtNewQuests = NetworkTime.FromTimestamp(ProfileData.Instance.PlayerData.QuestData.NextChainTime);
        var now = NetworkTime.FromTimestamp(NetworkTime.NowCached);

        return QuestTimer.IsTimeOut(now, dtNewQuests);
    }

    public bool NextQuestInspector(QuestState state)
    {
        var currentTime = NetworkTime.FromTimestamp(NetworkTime.NowCached);

        // Only the two timed states have deadlines; any other state returns false.
        switch (state)
        {
            case QuestState.QUEST_IN_DELAY:
                var questTimer = NetworkTime.FromTimestamp(ProfileData.Instance.PlayerData.QuestData.NextQuestTime);
                if (QuestTimer.IsTimeOut(currentTime, questTimer)) return true;
                break;
            case QuestState.QUESTS_IS_REFRESH:
                var endDayTimer = NetworkTime.FromTimestamp(ProfileData.Instance.PlayerData.QuestData.NextChainTime);
                if (QuestTimer.IsTimeOut(currentTime, endDayTimer)) return true;
                break;
        }
        return false;
    }

    public string Timer(QuestState state)
    {
        var timer = String.Empty;

        if (state == QuestState.QUEST_IN_DELAY)
        {
            // Uses TimeSpan's default text, hh:mm:ss, with a day prefix such as 1.02:00:00 when a
            // day or more remains. Other states give an empty string.
            timer = TimeToNextQuest.ToString();
        }
        else if (state == QuestState.QUESTS_IS_REFRESH)
        {
            timer = TimeToNextDay.ToString();
        }
        return timer;
    }
    
    IEnumerator TimeCoroutine(QuestState state)
    {
        var oneSecond = TimeSpan.FromSeconds(1);

        if (state == QuestState.QUEST_IN_DELAY)
        {
            // Counts the precomputed TimeSpan down rather than rereading the clock. It waits one
            // scaled-time second per step, so the countdown follows Time.timeScale.
            while (TimeToNextQuest.TotalSeconds > 0)
            {
                yield return new WaitForSeconds(1f);
                TimeToNextQuest -= oneSecond;
            }
            // The delay is cleared before advancing, so the saved profile no longer holds the
            // elapsed deadline.
            IsQuestTimerActived = false;
            UpdateQuest();
        }
        else if (state == QuestState.QUESTS_IS_REFRESH)
        {
            while (TimeToNextDay.TotalSeconds > 0)
            {
                yield return new WaitForSeconds(1f);
                TimeToNextDay -= oneSecond;
            }
            UpdateChainQuests();
        }
    }
    
    public Coroutine QuestRoutine;
    public Coroutine ChainQuestRoutine;
    public TimeSpan TimeToNextDay;
    public TimeSpan TimeToNextQuest;
    public TournamentQuestData QuestData => ProfileData.Instance.PlayerData.QuestData;
    public int ConditionQuest => QuestData.subQuest;
    
    public void CompleteChainQuests()
    {
        IsLastQuest = true;
    }
    
    /// <summary>
    /// Restarts the chain at its first quest, cancels a running quest delay and arms the countdown
    /// to the next day.
    /// </summary>
    public void UpdateChainQuests()
    {
        if (QuestRoutine != null) StopCoroutine(QuestRoutine);
        QuestData.currentQuest = 0;
        QuestData.subQuest = 0;
        State = QuestState.QUEST_IN_PROGRESS;
        CalculateNextDay();
        UpdateUI();
        JsonManager.Serialize(true);
    }
    
    public void UpdateQuest()
    {
        // Moves to the next quest in the chain, resets its sub-progress and any delay, and reopens
        // it as in progress.
        QuestData.currentQuest++;
        if (QuestRoutine != null) StopCoroutine(QuestRoutine);
        QuestData.subQuest = 0;
        ProfileData.Instance.PlayerData.QuestData.NextQuestTime = 0;
        State = QuestState.QUEST_IN_PROGRESS;
        UpdateUI();
        JsonManager.Serialize(true);
    }
    
    private void UpdateUI()
    {
        // Only panels that are currently active are refreshed; a missing UITournament instance
        // skips the refresh.
        if (UITournament.Instance != null)
        {
            if (UITournament.Instance.UICoroutine != null) StopCoroutine(UITournament.Instance.UICoroutine);
            if (UITournament.Instance.gameObject.activeSelf) UITournament.Instance.UpdateUI();
            if (UITournament.Instance.Parthnership.gameObject.activeSelf) UITournament.Instance.Parthnership.UIUpdate();
        }
    }

    public void RewardSeason()
    {
        foreach (var counter in TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].SeasonQuestReward.Keys)
        {
            // Season reward keys are integer strings. The key equal to the current season quest
            // counter is granted and shown, and a non-numeric key makes Int32.Parse throw.
            if (Int32.Parse(counter) == QuestData.currentSeasonQuestCounter)
            {
                TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].SeasonQuestReward[counter].TakeReward(MoneySource.Unknown);
                RewardPanel.Show(TournamentManager.Instance.DB.Seasons[TournamentManager.Instance.DB.LoadedSeason].SeasonQuestReward[counter], 1);
            }
        }
    }

    private void Awake()
    {
        // The last instance to run Awake becomes the static Instance used by other code.
        Instance = this;
    }
}

public class QuestTimer
{
    public static bool IsTimeOut(DateTime currentTime, DateTime specifiedTime)
    {
        Debug.Log("DateTimeCurrentValue: " + currentTime);
        Debug.Log("DateTimeNextValue: " + specifiedTime);
        Debug.Log("DateTimeValue: " + DateTime.Compare(currentTime, specifiedTime));
        Debug.Log("IsTimeOut"+(DateTime.Compare(currentTime, specifiedTime) >= 0));
        // Reaching the deadline exactly counts as timed out, since Compare returns 0 for equal
        // times.
        return DateTime.Compare(currentTime, specifiedTime) >= 0;
    }
}
