/// <summary>
/// The last played mode, stored by number in the "LastTraceType" preference: 0 campaign, 1 to 4
/// Endless and Time one- and two-way (TraceContainerUI), 5 tournament (TournamentController).
/// LastChangeType reads the same preference with the same numbers.
/// </summary>
public enum EnumGame
{
    Campain = 0,
    Endless = 1,
    Endless_river = 2,
    Time = 3,
    Time_river = 4,
    League = 5
}
