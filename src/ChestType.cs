/// <summary>
/// A chest reward's SubIndex casts straight to it (Reward.cs).
/// </summary>
public enum ChestType
{
    General = 0,
    Premium = 1,
    SuperPremium = 2
}
