/// <summary>
/// Play modes numbered by order: MENU is 0 and default, FREE_DRIFT 1.
/// </summary>
public enum TypePlay
{
    MENU,
    FREE_DRIFT
}
