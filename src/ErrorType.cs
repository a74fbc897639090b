/// <summary>
/// Reasons ErrorPanel shows; getKey maps each to a localized message key.
/// </summary>
public enum ErrorType
{
    CarsRequired,
    LevelRequired,
    InternetIsRequired,
    LoginIsRequired
}
