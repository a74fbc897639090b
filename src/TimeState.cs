/// <summary>
/// Two time speeds: Normal is 0 and the default, Fastest is 1.
/// </summary>
public enum TimeState
{
    Normal,
    Fastest
}
