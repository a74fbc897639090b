/// <summary>
/// A contract's state as the contracts server reports it.
/// </summary>
public enum ContractState
{
    Available,
    InProgress,
    Completed
}
