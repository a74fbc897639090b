/// <summary>
/// The number indexes the race's card config and counters; cards 0, 1 and 2 are coloured red,
/// green and blue (RaceManager).
/// </summary>
public enum TrafficCardType
{
    Red = 0,
    Green = 1,
    Blue = 2
}
