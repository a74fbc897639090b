/// <summary>
/// Which garage panel opens after the garage scene loads.
/// </summary>
public enum GarageStartState
{
    Main = 0,
    Upgrade,
    Tournament
}
