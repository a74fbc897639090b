/// <summary>
/// Names are resource names, e.g. UI/TrafficRaceImages/Night.
/// </summary>
public enum TrackType
{
    Noonday,
    Evening,
    Night,
    Rain,
    AfterRain,
    Desert,
    DesertStorm
}
