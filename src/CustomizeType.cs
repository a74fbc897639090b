/// <summary>
/// Customisation categories with fixed numbers: COLORS is 0, DISKS 1.
/// </summary>
public enum CustomizeType
{
    COLORS = 0,
    DISKS = 1
}
