/// <summary>
/// Only the name is used, as the analytics source of a money change.
/// </summary>
public enum MoneySource
{
    Unknown,
    Race,
    LevelUp,
    Upgrade,
    Track,
    SkipUpgrade,
    NitroCar,
    FullCar,
    Custom,
    AdvBonusGarage
}
