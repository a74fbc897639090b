/// <summary>
/// The "LastTraceType" preference as MapSelectionUI reads it; the same numbers as EnumGame.
/// </summary>
public enum LastChangeType
{
    CAMPAIN_LAST_TRACE = (int)EnumGame.Campain,
    ENDLESS = (int)EnumGame.Endless,
    ENDLESS_RIVER = (int)EnumGame.Endless_river,
    TIME = (int)EnumGame.Time,
    TIME_RIVER = (int)EnumGame.Time_river,
    TOURNAMENT = (int)EnumGame.League
}
