namespace UI.Interfaces
{
    /// <summary>
    /// A panel that shows the stats of a car; StatsBar and AutoStoreUIController implement it.
    /// </summary>
    public interface IStatsUpdate
    {
        void AcceptAction(int carId);
    }
}
