/// <summary>
/// What Escape does during a race (GameManager.Update).
/// </summary>
public enum InTraceMode
{
    DONT_PAUSE,
    PAUSE,
    FINISH_ANIM,
    FINISH_OVER
}
