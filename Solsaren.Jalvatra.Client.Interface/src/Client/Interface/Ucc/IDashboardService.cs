namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The connection to the contact centre's dashboard hub: queues, sessions, statistics.
    /// </summary>
    public interface IDashboardService : IConnectionService
    {
    }
}
