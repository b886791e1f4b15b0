using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.Messages;
using Xunit;

namespace Snapper.Tests.Services
{
    /// <summary>
    /// The agent's own presence, which AgentService sends to the selected contact centre when its
    /// settings say so; and the agent list's service part: a supervisor sets another agent's presence.
    /// </summary>
    [Collection(ServicesCollection.Name)]
    public class AgentServiceTests
    {
        [Fact]
        public async Task With_update_agent_presence_on_my_presence_reaches_the_selected_contact_centre_until_it_is_switched_off()
        {
            using var snapper = await SnapperServices.StartAsync();
            var centre = snapper.Open();
            var settings = snapper.Configure("Centre", isUpdateAgentPresence: true);

            // Selected, the contact centre gets the presence the client has (available on sign-in).
            await snapper.ConnectAsync(centre);
            Assert.Equal(Presence.Available, centre.FindAgent(snapper.Me).CsPresenceState);

            await snapper.Client.Self.ChangePresenceAsync(Status.Busy);
            Assert.Equal(Presence.Busy, centre.FindAgent(snapper.Me).CsPresenceState);

            // Switched off, the contact centre is told the agent is offline, and nothing more.
            settings.Value("IsUpdateAgentPresence").Value = bool.FalseString;
            settings.Commit();
            Assert.Equal(Presence.Offline, centre.FindAgent(snapper.Me).CsPresenceState);
            await snapper.Client.Self.ChangePresenceAsync(Status.Away);
            Assert.Equal(Presence.Offline, centre.FindAgent(snapper.Me).CsPresenceState);
        }

        [Fact]
        public async Task With_update_agent_presence_off_nothing_is_sent_until_it_is_switched_on()
        {
            using var snapper = await SnapperServices.StartAsync();
            var centre = snapper.Open();
            var settings = snapper.Configure("Centre", isUpdateAgentPresence: false);

            await snapper.ConnectAsync(centre);
            await snapper.Client.Self.ChangePresenceAsync(Status.Busy);
            Assert.Equal(Presence.Offline, centre.FindAgent(snapper.Me).CsPresenceState);

            settings.Value("IsUpdateAgentPresence").Value = bool.TrueString;
            settings.Commit();
            Assert.Equal(Presence.Busy, centre.FindAgent(snapper.Me).CsPresenceState);

            // Left as it was found: the next test's service must not send for this one.
            settings.Value("IsUpdateAgentPresence").Value = bool.FalseString;
            settings.Commit();
        }

        [Fact]
        public async Task A_contact_centre_chosen_after_another_gets_the_current_presence()
        {
            using var snapper = await SnapperServices.StartAsync();
            var north = snapper.Open("North");
            var south = snapper.Open("South");
            snapper.Configure("North", isUpdateAgentPresence: true);
            snapper.Configure("South", isUpdateAgentPresence: true);
            var northManager = await snapper.ConnectAsync(north);

            // Available went to North; chosen next, South gets it too.
            await snapper.ConnectAsync(south);
            Assert.Equal(Presence.Available, south.FindAgent(snapper.Me).CsPresenceState);

            // Away went to South; chosen again, North gets it.
            await snapper.Client.Self.ChangePresenceAsync(Status.Away);
            snapper.UccService.OnUccChanged(northManager);
            Assert.Equal(Presence.Away, north.FindAgent(snapper.Me).CsPresenceState);
        }

        [Fact]
        public async Task A_supervisor_sets_another_agents_presence_and_reason_code_at_the_selected_contact_centre()
        {
            using var snapper = await SnapperServices.StartAsync();
            var centre = snapper.Open();
            var bob = centre.AddAgent("sip:bob@example.com", "Bob", UccRole.Formal | UccRole.CallCenterAgent);
            centre.AddReasonCode("Lunch", 7, 15500);
            await snapper.ConnectAsync(centre);
            using var notices = new SnapperServices.HeaderNotifications();

            // The agent list's presence menu: 0 available, 1 away, 2 busy, 3 (reset) as available.
            WeakReferenceMessenger.Default.Send(new RemotePresenceUpdateMessage(this, bob.SipAddress, 2));
            Assert.Equal(Presence.Busy, bob.PresenceState);

            WeakReferenceMessenger.Default.Send(new RemotePresenceUpdateMessage(this, bob.SipAddress, 7, isCustomReasonCode: true));
            Assert.Equal(("Lunch", Presence.Away), (bob.ReasonCode, bob.PresenceState));

            WeakReferenceMessenger.Default.Send(new RemotePresenceUpdateMessage(this, bob.SipAddress, 3));
            Assert.Equal((string.Empty, Presence.Available), (bob.ReasonCode, bob.PresenceState));
            Assert.Empty(notices.Messages);

            // A reason code the contact centre does not have is refused, and the user is told.
            WeakReferenceMessenger.Default.Send(new RemotePresenceUpdateMessage(this, bob.SipAddress, 99, isCustomReasonCode: true));
            Assert.EndsWith(": sip:bob@example.com", Assert.Single(notices.Messages).Text);
        }
    }
}
