namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The connection to the contact centre's attendant hub: agents, calls, presence.
    /// </summary>
    public interface IAttendantService : IConnectionService
    {
    }
}
