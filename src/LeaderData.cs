/*
 * LeaderDataTrace pairs a track id with one LeaderData. LeaderData is a value-type leaderboard row
 * holding a name, a score and silver and experience rewards.
 */
using Newtonsoft.Json;

[System.Serializable]
public class LeaderDataTrace
{
    public int traceId;
    public LeaderData leaderData;

    public LeaderDataTrace(int traceId, LeaderData leaderData)
    {
        this.traceId = traceId;
        this.leaderData = leaderData;
    }
}

[System.Serializable]
public struct LeaderData
{
    public string Name;
    public int Score;
    public int RewardSilver;
    public int RewardExp;

    /// <summary>
    /// Newtonsoft JSON skips this field. The constructor sets it to a zero Times.
    /// </summary>
    [JsonIgnore]
    public Times Time;

    public LeaderData(string name, int score, int rewardSilver, int rewardExp)
    {
        Name = name;
        Score = score;
        RewardSilver = rewardSilver;
        RewardExp = rewardExp;
        Time = new Times(0, 0, 0);
    }
}
