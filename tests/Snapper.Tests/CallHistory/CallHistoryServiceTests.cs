using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Time.Testing;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service;
using Xunit;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;

namespace Snapper.Tests.CallHistory
{
    /// <summary>
    /// The call history as CallHistoryOverviewViewModel keeps it: the agent's calls at the selected
    /// contact centre, seen through the Core as the program joins it, with a stand-in contact centre
    /// playing the server and a clock of the test's.
    /// </summary>
    public class CallHistoryServiceTests
    {
        /// <summary>
        /// The signed-in agent's address; LoggedOnAgent reports it, and the centre adds, logs on
        /// and dials through it.
        /// </summary>
        private const string Agent = "sip:agent@contoso.com";
        private const string Colleague = "sip:colleague@contoso.com";
        /// <summary>
        /// The only skill in these tests; the agents are added with it and the manager's DCI skill
        /// is set to it.
        /// </summary>
        private const string Skill = "Sales";

        // A Monday, 09:00 (the fake clock's local time zone is UTC).
        private readonly FakeTimeProvider _clock = new(new DateTimeOffset(2024, 5, 6, 9, 0, 0, TimeSpan.Zero));
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own Core, centre,
        /// manager and history.
        /// </summary>
        private readonly ProgramCore _core = new();
        private ContactCentre _centre;
        private UccManager _uccManager;
        private CallHistoryService _history;

        [Fact]
        public async Task The_agents_calls_are_grouped_by_day_and_filtered_to_incoming_outgoing_and_missed()
        {
            await StartAsync();

            // Monday: a call the agent takes for two minutes.
            var taken = _centre.Call("sip:ann@example.com", Skill);
            _centre.Accept(taken.CallId);
            // These two minutes between Accept and HangUp become the Duration "00:02:00" asserted
            // below.
            _clock.Advance(TimeSpan.FromMinutes(2));
            _centre.HangUp(taken.CallId);

            // Tuesday: a call that rings and ends before the agent takes it, then one the agent dials.
            _clock.Advance(TimeSpan.FromDays(1));
            // Hung up without an Accept, so it is the missed call with duration "00:00:00".
            var missed = _centre.Call("tel:+31201234567", Skill);
            _centre.HangUp(missed.CallId);
            _clock.Advance(TimeSpan.FromMinutes(5));
            // The outgoing call is made through the manager, not the centre; Single expects it to
            // be the centre's only session at this point and takes its CallId.
            await _uccManager.DciManager.DialAsync(Agent, "sip:bob@example.com");
            var dialled = _centre.Sessions.Single().CallId;
            _centre.Accept(dialled);
            _clock.Advance(TimeSpan.FromSeconds(30));
            _centre.HangUp(dialled);

            // Days(null) covers all categories, newest day first and, within a day, newest call
            // first: the dialled call comes before the missed one made five minutes earlier.
            var days = _history.Days(null);
            Assert.Equal(new[] { new DateTime(2024, 5, 7), new DateTime(2024, 5, 6) }, days.Select(d => d.Key));
            Assert.Equal(new[] { "sip:bob@example.com", "tel:+31201234567" }, days[0].Select(c => c.SipUri));
            Assert.Equal(new[] { "sip:ann@example.com" }, days[1].Select(c => c.SipUri));

            var incoming = Assert.Single(Assert.Single(_history.Days(CallHistoryType.Incoming)));
            // TimeOfCall is the clock when the call came in, not when it ended; UCCName is the
            // name the centre was opened with in StartAsync.
            Assert.Equal(("sip:ann@example.com", true, "00:02:00", new DateTime(2024, 5, 6, 9, 0, 0), "History"),
                (incoming.SipUri, incoming.IsHandled, incoming.Duration, incoming.TimeOfCall, incoming.UCCName));
            var outgoing = Assert.Single(Assert.Single(_history.Days(CallHistoryType.Outgoing)));
            Assert.Equal(("sip:bob@example.com", true, "00:00:30"), (outgoing.SipUri, outgoing.IsHandled, outgoing.Duration));
            var missedCall = Assert.Single(Assert.Single(_history.Days(CallHistoryType.Missed)));
            Assert.Equal(("tel:+31201234567", false, "00:00:00"), (missedCall.SipUri, missedCall.IsHandled, missedCall.Duration));
        }

        [Fact]
        public async Task A_call_ends_for_the_agent_when_it_leaves_the_agent_and_counts_as_taken_only_when_the_agent_took_it()
        {
            await StartAsync();
            // The colleague serves the same skill at level 1 and reports the same presence value
            // as the agent.
            _centre.AddAgent(Colleague, "Colleague", UccRole.CallCenterAgent, new Dictionary<string, int> { [Skill] = 1 });
            _centre.LogOn(Colleague);
            _centre.ReportPresence(Colleague, 3500);

            // The agent (level 2) takes a call for a minute and hands it to the colleague, who takes it on.
            var handedOn = _centre.Call("sip:ann@example.com", Skill);
            _centre.Accept(handedOn.CallId);
            _clock.Advance(TimeSpan.FromMinutes(1));
            // The handover goes through the Core's session manager; the Accept after it is the
            // colleague's.
            await _core.SessionManager.TransferSession(handedOn.CallId, Colleague);
            _centre.Accept(handedOn.CallId);
            _clock.Advance(TimeSpan.FromMinutes(1));
            // The minute after the handover is not counted: the asserted duration for this call is
            // "00:01:00", only the time with the agent.
            _centre.HangUp(handedOn.CallId);

            // The colleague takes a call and hands it to the agent, who lets it ring until it ends.
            _centre.LogOff(Agent);
            var handedToAgent = _centre.Call("sip:bob@example.com", Skill);
            _centre.Accept(handedToAgent.CallId);
            _centre.LogOn(Agent);
            // The agent is logged on again and given the call but never accepts it before the
            // hang-up.
            await _core.SessionManager.TransferSession(handedToAgent.CallId, Agent);
            _centre.HangUp(handedToAgent.CallId);

            var calls = _history.Days(null).SelectMany(d => d).ToList();
            Assert.Equal(2, calls.Count);
            // Newest first: the call handed to the agent and left ringing counts as Missed and not
            // handled.
            Assert.Equal((CallHistoryType.Missed, false), (calls[0].Category, calls[0].IsHandled));
            Assert.Equal("sip:bob@example.com", calls[0].SipUri);
            Assert.Equal((CallHistoryType.Incoming, true, "00:01:00"), (calls[1].Category, calls[1].IsHandled, calls[1].Duration));
            Assert.Equal("sip:ann@example.com", calls[1].SipUri);
        }

        [Fact]
        public async Task The_history_is_that_of_the_selected_contact_centre_and_a_contacts_calls_go_together()
        {
            await StartAsync();
            // Three one-minute calls on the same day; the first customer calls twice.
            foreach (var customer in new[] { "sip:ann@example.com", "sip:bob@example.com", "sip:ann@example.com" })
            {
                var call = _centre.Call(customer, Skill);
                _centre.Accept(call.CallId);
                _clock.Advance(TimeSpan.FromMinutes(1));
                _centre.HangUp(call.CallId);
            }

            // Newest first, so calls[0] is the third call, calls[1] the second customer's and
            // calls[2] the first call.
            var calls = _history.Days(null).Single().ToList();
            var latestWithAnn = calls[0];
            // RelatedTo gives the other calls with the same contact, without the one it is asked
            // about.
            Assert.Equal(new[] { calls[2] }, _history.RelatedTo(latestWithAnn));

            // With no centre selected the history shows nothing; selecting the manager again
            // brings back all three calls.
            _history.ConfigureUcc(null);
            Assert.Empty(_history.Days(null));
            _history.ConfigureUcc(_uccManager);
            Assert.Equal(3, _history.Days(null).Single().Count());

            // Deleting the middle call leaves the other two in their order.
            _history.Delete(calls[1]);
            Assert.Equal(new[] { latestWithAnn, calls[2] }, _history.Days(null).Single());
            // DeleteRelated removes the call and its related calls and returns them all; they are
            // compared as a set, so their order is not asserted.
            Assert.Equal(new HashSet<CallHistoryModel> { latestWithAnn, calls[2] }, _history.DeleteRelated(latestWithAnn).ToHashSet());
            Assert.Empty(_history.Days(null));
        }

        /// <summary>
        /// The contact centre "History" with the agent logged on and available in one skill, its
        /// manager connected and selected in the Core, and the history following it.
        /// </summary>
        private async Task StartAsync()
        {
            // A new hub address on each run keeps the centres of different tests apart.
            var hub = $"http://history-{Guid.NewGuid():N}.test";
            _centre = ContactCentre.Open(hub, "History", _clock);
            // With no wrap-up time the agent is not held in wrap-up after a hang-up, and the tests
            // make their calls one after another.
            _centre.WrapUpTime = TimeSpan.Zero;
            _centre.AddAgent(Agent, "Agent", UccRole.CallCenterAgent, new Dictionary<string, int> { [Skill] = 2 });
            _centre.LogOn(Agent);
            _centre.ReportPresence(Agent, 3500);

            var info = new UccManagerInfo("History");
            // Both services point at this centre's hub: call control for the attendant and the
            // dashboard.
            info.Services.Add(new UccServiceInfo(hub + "/AttendantService", "Attendant", null, ServiceInfoType.CallControl));
            info.Services.Add(new UccServiceInfo(hub + "/DashboardService", "Dashboard", null, ServiceInfoType.Dashboard));
            // The manager goes through init, connect, start, connection and agent registration and
            // a state query, in this order, before the Core gets it.
            _uccManager = new UccManager(info, CancellationToken.None, null);
            _uccManager.SetDCISkill(Skill);
            await _uccManager.InitAsync();
            await _uccManager.ConnectAsync();
            await _uccManager.StartAsync(CancellationToken.None);
            await _uccManager.RegisterConnection();
            await _uccManager.RegisterAgent(Agent);
            await _uccManager.UccState();

            _core.AddUccManager(_uccManager);
            // Selects the centre by the name given to UccManagerInfo.
            _core.UccChanged("History");

            // The history gets the test's clock, so call times and durations come from the
            // advances above.
            _history = new CallHistoryService(_core.SessionManager, new LoggedOnAgent(), _clock);
            _history.ConfigureUcc(_uccManager);
        }

        /// <summary>
        /// An identity that is always logged on as the agent's address, with no Self.
        /// </summary>
        private sealed class LoggedOnAgent : IIdentityService
        {
            public ISelf Self => null;

            public ClientType ClientType => ClientType.Skype4Business;

            public bool IsLoggedOn => true;

            public string AgentSipUri => Agent;

            public string AgentDisplayName => "Agent";
        }
    }
}
