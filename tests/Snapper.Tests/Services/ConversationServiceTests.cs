/*
 * Checks that ConversationService tracks each call as one session keyed by its conversation id.
 * The contact centre first hunts the agent, and the Skype for Business client then rings, connects
 * and ends the call. A second call with an unrelated id runs alongside. Handlers for hunt,
 * notified, connected and disconnected record each event with its id and session, so order,
 * session identity and session removal can all be asserted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Adapter.SfB;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Snapper.Service;
using Xunit;

namespace Snapper.Tests.Services
{
    /// <summary>
    /// ConversationService follows each call by its id, from the contact centre's hunt through the
    /// client's ringing, answered and ended call.
    /// </summary>
    [Collection(ServicesCollection.Name)]
    public class ConversationServiceTests
    {
        [Fact]
        public async Task A_hunted_call_is_one_session_from_hunt_to_disconnect_beside_a_call_of_another_id()
        {
            using var snapper = await SnapperServices.StartAsync();
            var centre = snapper.Open();
            // The agent is connected, logged on and reported with code 3500, so the centre can
            // hunt them.
            await snapper.ConnectAsync(centre);
            centre.LogOn(snapper.Me);
            centre.ReportPresence(snapper.Me, 3500);
            var conversations = snapper.ConversationService;
            var heard = new List<(string Event, string Id, ConversationSession Session)>();
            conversations.RegisterOnHunt(s => heard.Add(("hunt", s.ConversationSessionData.ConversationId, s)));
            conversations.RegisterOnModalityNotified(s => heard.Add(("notified", s.ConversationSessionData.ConversationId, s)));
            conversations.RegisterOnModalityConnected(s => heard.Add(("connected", s.ConversationSessionData.ConversationId, s)));
            conversations.RegisterOnModalityDisconnected(s => heard.Add(("disconnected", s.ConversationSessionData.ConversationId, s)));
            var client = (SfbConversationManager)snapper.Client.ConversationManager;

            // The contact centre hunts the agent, and the call rings in the client under its id.
            var call = centre.Call("sip:customer@example.com", "Sales");
            // The client call carries the centre's CallId, which lets the service join it to the
            // hunt's session.
            var ringing = await client.RingAsync("sip:customer@example.com", call.CallId);
            // A call of the agent's own rings at the same time.
            var other = await client.RingAsync("sip:friend@example.com", "other-call");

            var hunted = heard[0].Session;
            // The hunt comes first, then a notified event for each ringing call. The hunted call's
            // notified event carries the very same session object created at the hunt.
            Assert.Equal(new[] { ("hunt", call.CallId), ("notified", call.CallId), ("notified", "other-call") }, heard.Select(h => (h.Event, h.Id)));
            Assert.Same(hunted, heard[1].Session);
            // Only the hunted session carries the contact centre's name, the agent's address and
            // an audio correlation id; the call of the agent's own has no UccName.
            Assert.Equal(("Centre", snapper.Me), (hunted.ConversationSessionData.UccName, hunted.ConversationSessionData.AgentUri));
            Assert.NotEmpty(hunted.ConversationSessionData.AudioSessionCorrelationId);
            Assert.Null(heard[2].Session.ConversationSessionData.UccName);
            Assert.Equal(2, conversations.Sessions.Count);

            ringing.Voice.ChangeState(ModalityState.Connected);
            Assert.Equal(("connected", call.CallId), (heard[3].Event, heard[3].Id));
            // Connecting sets the session's direction to Inbound.
            Assert.Equal(ConversationDirection.Inbound, hunted.ConversationSessionData.ConversationDirection);

            ringing.End();
            Assert.Equal(("disconnected", call.CallId), (heard[4].Event, heard[4].Id));
            // Ending the hunted call raises one disconnected event and removes only its session.
            Assert.Equal(5, heard.Count);
            Assert.Equal("other-call", Assert.Single(conversations.Sessions).ConversationSessionData.ConversationId);

            other.End();
            Assert.Equal(("disconnected", "other-call"), (heard.Last().Event, heard.Last().Id));
            // Once both calls end, no sessions are left.
            Assert.Empty(conversations.Sessions);
        }
    }
}
