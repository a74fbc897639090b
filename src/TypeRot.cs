/// <summary>
/// Rotation axes numbered by order: X is 0 and default, Y 1.
/// </summary>
public enum TypeRot
{
    X,
    Y
}
