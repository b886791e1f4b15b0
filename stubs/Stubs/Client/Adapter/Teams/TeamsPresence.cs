// Stand-in for Microsoft Teams (Solsaren.Jalvatra.Client.Adapter.Teams): the signed-in user's presence as
// TeamsAdapter.GetPresence reads it.
namespace Solsaren.Jalvatra.Client.Adapter.Teams
{
    public class TeamsPresence
    {
        public TeamsPresence(TeamsAvailability availability, TeamsActivity activity)
        {
            Availability = availability;
            Activity = activity;
        }

        public TeamsAvailability Availability { get; }

        public TeamsActivity Activity { get; }
    }
}
