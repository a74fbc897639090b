/// <summary>
/// A car part. A CarUpgrade reward's Value casts straight to it, and the upgrade rows are ordered
/// 0 motor, 1 turbo, 2 wheels; the name is part of the part's sprite name.
/// </summary>
public enum TypeDetail
{
    Motor = 0,
    Turbo = 1,
    Wheels = 2
}
