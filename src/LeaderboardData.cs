/*
 * Serializable reply for one leaderboard: the mode and game type it answers, totals, the player's
 * own entry and place, and the ranked rows.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LeaderboardData {
    public int mode;
    public int gameType;
    public int totalPlayers;
    public int myPlace;
    public LeaderboardScoreData me;
    public List<LeaderboardScoreData> rows;
}
