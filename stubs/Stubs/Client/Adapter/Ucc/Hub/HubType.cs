// Stand-in for the hub kinds of the contact-centre (UCC) hub adapter: the dashboard hub (queues, sessions,
// statistics) and the attendant hub (agents, calls, presence). A hub connection is named after its kind
// ("DashboardHub", "AttendantHub").
namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public enum HubType
    {
        Dashboard,
        Attendant
    }
}
