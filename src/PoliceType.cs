/// <summary>
/// PoliceAI picks TYPE_1 or TYPE_2 with Random.Range(1, 3), so NONE must stay 0.
/// </summary>
public enum PoliceType
{
    NONE = 0,
    TYPE_1 = 1,
    TYPE_2 = 2
}
