/// <summary>
/// Holds one flag recording whether a color has been purchased.
/// </summary>
public class ColorData
{
    public bool ISPurchased;
}
