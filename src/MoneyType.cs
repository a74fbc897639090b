/// <summary>
/// Stored by number: reward SubIndex 0, 1, 4 and 5 cast straight to it (Reward.cs). Silver and
/// Fuel are the older names of InGame and ContractFuel.
/// </summary>
public enum MoneyType
{
    InGame = 0,
    Gold = 1,
    Detail = 2,
    InApp = 3,
    ContractFuel = 4,
    Key = 5,
    Silver = InGame,
    Fuel = ContractFuel
}
