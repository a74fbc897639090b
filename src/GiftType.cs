/// <summary>
/// The kind of a Reward; rewards in GameData store it by number.
/// </summary>
public enum GiftType
{
    Money,
    Car,
    Exp,
    Track,
    CarUpgrade,
    Unlockcar,
    Fuel,
    Premium,
    Detail,
    Chest,
    NoAds
}
