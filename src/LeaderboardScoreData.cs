/*
 * Serializable record of one leaderboard entry (name, score, car id, car rating) that a table row
 * displays.
 */
using System;

[Serializable]
public class LeaderboardScoreData {
    public string Username;
    public int Score;
    public int CarId;
    public float CarRating;

    public LeaderboardScoreData(string username, int score, int carId, float carRating) {
        Username = username;
        Score = score;
        CarId = carId;
        CarRating = carRating;
    }
}
