/// <summary>
/// Its only member, BACK, is 0 and so also the default value.
/// </summary>
public enum TypePosition
{
    BACK
}
