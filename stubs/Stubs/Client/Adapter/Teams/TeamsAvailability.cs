// Stand-in for Microsoft Teams (Solsaren.Jalvatra.Client.Adapter.Teams): the availability of a Teams user's presence,
// as the presence plug-in reads it.
namespace Solsaren.Jalvatra.Client.Adapter.Teams
{
    public enum TeamsAvailability
    {
        Available,
        AvailableIdle,
        Busy,
        BusyIdle,
        DoNotDisturb
    }
}
