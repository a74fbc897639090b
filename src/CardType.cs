/// <summary>
/// The colour of a chest reward card.
/// </summary>
public enum CardType
{
    Blue,
    Cyan,
    Green,
    Orange,
    Violet,
    Red
}
