/// <summary>
/// The number is part of the leaderboard key; the name is part of the mode and best-score keys.
/// </summary>
public enum GameType
{
    Time,
    Endless,
    Checkpoint,
    Cards,
    Survival
}
