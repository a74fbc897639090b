/// <summary>
/// Serializable data for one recorded race: the score, track and mode settings, the racer's id,
/// name and level, and the car's id, level, paint and disk indices and the tuning values passed
/// into CarConfig.
/// </summary>
[System.Serializable]
public class RaceRecord
{
    public int score;
    public int trackId;
    public GameType gameType;
    public TrackType trackType;
    public TrafficMode trafficMode;
    public string playerId;
    public string playerName;
    public int playerLevel;
    public int colorIndex;
    public int diskIndex;
    public int carId;
    public float carK;
    public int carLevel;
    public float ms;
    public float ac;
    public float c;
}
