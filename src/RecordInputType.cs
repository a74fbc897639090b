/// <summary>
/// Four driving inputs numbered 0 to 3, in declaration order: Brake first.
/// </summary>
public enum RecordInputType
{
    Brake,
    Gas,
    Left,
    Right
}
