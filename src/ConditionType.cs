/// <summary>
/// The kind of a tournament quest's goal; the quest counts one per won race up to its Value.
/// </summary>
public enum ConditionType
{
    Win
}
