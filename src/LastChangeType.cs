/// <summary>
/// The "LastTraceType" preference as MapSelectionUI reads it; the same numbers as EnumGame.
/// </summary>
public enum LastChangeType
{
    CAMPAIN_LAST_TRACE = (int)EnumGame.Campain,
    TOURNAMENT = (int)EnumGame.League
}
