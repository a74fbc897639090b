/// <summary>
/// Held by FarmBriefingUiFix for the Inspector; nothing reads it.
/// </summary>
public enum TypeScreen
{
}
