/// <summary>
/// Two ways a race can end: a crash or time running out.
/// </summary>
public enum GameOverType
{
    Crash,
    TimeOver
}
