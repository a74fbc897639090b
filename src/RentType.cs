/// <summary>
/// Four rent states numbered 0 to 3 by order; NONE is the default.
/// </summary>
public enum RentType
{
    NONE,
    RENT,
    FULL,
    Default
}
