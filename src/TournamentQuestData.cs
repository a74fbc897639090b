/*
 * Serializable quest progress of the player for one season, replaced as a whole when the season
 * changes.
 */
using System;
using UnityEngine;
[Serializable]
public class TournamentQuestData
{
    /// <summary>
    /// Starts with all counters and times at zero and four cleared season reward flags.
    /// </summary>
    public TournamentQuestData()
    {
        subQuest = 0;
        currentQuest = currentChanckLeague = currentSeasonQuestCounter = 0;
        NextQuestTime = NextChainTime = 0;
        IsSeasonQuestComplete = new bool[4];
    }
    public int CurrentSeason;
    public int currentSeasonQuestCounter;
    public int currentChanckLeague;
    private int _currentQuest;
    /// <summary>
    /// Every assignment is also written to the log.
    /// </summary>
    public int currentQuest { get { return _currentQuest; } set { _currentQuest = value; Debug.Log(value); } }
    public int subQuest;
    public long NextQuestTime;
    public long NextChainTime;
    public bool[] IsSeasonQuestComplete;
    public QuestState currentState;
    public QuestState GetState()
    {
        return currentState;
    }
    public void SetState(QuestState state)
    {
        currentState = state;
    }
}
