/*
 * Tests a supervisor joining an agent's call through the workplace's contact centre. Each test
 * opens one agent workplace whose user holds the formal, call centre agent and supervisor roles,
 * and records every header notification sent on the default messenger. StartServices registers the
 * identity and session services, then starts the auto-answer and supervisor services. The tests
 * then drive the contact centre and check its supervisor legs, the auto-answer service's
 * conversation id and the texts of the recorded notices. DisposeAsync unregisters the recorder and
 * disposes the workplace.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Service.SupervisorService;
using Xunit;
using ProgramStrings = Solsaren.Jalvatra.Snapper.Resources.Properties.Resources;

namespace Snapper.Tests.Services
{
    /// <summary>
    /// A supervisor (the client's user) joins an agent's call at the selected contact centre, with
    /// the services as App registers and starts them.
    /// </summary>
    [Collection(CallsCollection.Name)]
    public class SupervisorServiceTests : IAsyncLifetime
    {
        /// <summary>
        /// A different agent from the workplace's own user, so the first test supervises someone
        /// else's call.
        /// </summary>
        private const string AgentSipUri = "sip:agent@contoso.com";
        private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Notices are only added, never taken out, so Texts sees every notice raised since
        /// InitializeAsync.
        /// </summary>
        private readonly BlockingCollection<HeaderNotificationMessage> _notices = new();
        private AgentWorkplace _workplace;

        public async Task InitializeAsync()
        {
            _workplace = await AgentWorkplace.OpenAsync(UccRole.Formal | UccRole.CallCenterAgent | UccRole.Supervisor, available: false);
            // The default messenger is shared by the whole process, so this registration must be
            // paired with UnregisterAll in DisposeAsync.
            WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(this, (_, notice) => _notices.Add(notice));
        }

        public Task DisposeAsync()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
            _workplace.Dispose();
            return Task.CompletedTask;
        }

        [Fact]
        public async Task Listening_to_an_agents_call_gives_the_supervisors_leg_which_is_answered_at_once()
        {
            var (autoAnswer, supervisorService) = StartServices();

            // An agent takes a customer's call.
            _workplace.Centre.AddAgent(AgentSipUri, "Agent", UccRole.Formal | UccRole.CallCenterAgent, new Dictionary<string, int> { [AgentWorkplace.Skill] = 1 });
            _workplace.Centre.LogOn(AgentSipUri);
            _workplace.Centre.ReportPresence(AgentSipUri, 3500);
            var call = _workplace.Centre.Call("tel:+31201234567", AgentWorkplace.Skill);
            _workplace.Centre.Accept(call.CallId);

            // Listen is the requested mode, and it appears again in the expected notice text.
            await supervisorService.SuperviseCall(call.CallId, SupervisorCommandState.Listen);

            // Exactly one leg must exist, and its supervisor URI is the workplace user's own
            // address.
            var leg = Assert.Single(_workplace.Centre.SupervisorLegs);
            Assert.Equal(call.CallId, leg.CallId);
            Assert.Equal(_workplace.AgentSipUri, leg.SupervisorSipUri);
            // The auto-answer service holds the leg's conversation id, which lets the incoming leg
            // be told apart from other calls.
            Assert.Equal(leg.ConversationId, autoAnswer.SupervisorConversationId);

            // The contact centre calls the supervisor's client on the leg; automatic answer is off.
            var legCall = await _workplace.Conversations.RingAsync("tel:+31201234567", leg.ConversationId);
            // The voice connects even though automatic answer is off, so it is answered by
            // matching the stored conversation id.
            Assert.True(await AgentWorkplace.EventuallyAsync(() => legCall.Voice.State == ModalityState.Connected, _timeout));

            _workplace.Centre.AnswerSupervisorCall(leg.ConversationId);
            // The expected text is the supervising string, a comma and a space, then the state
            // name, for example ending in ", Listen".
            Assert.Contains($"{ProgramStrings.Supervisor_Supervising}, {SupervisorCommandState.Listen}", Texts());

            // The agent's call ends, and with it the supervision.
            _workplace.Centre.HangUp(call.CallId);
            Assert.Contains(ProgramStrings.Supervisor_StoppedSupervising, Texts());
        }

        [Fact]
        public async Task The_supervisor_cannot_listen_to_a_call_it_handles_itself()
        {
            var (autoAnswer, supervisorService) = StartServices();

            _workplace.Centre.LogOn(_workplace.AgentSipUri);
            _workplace.Centre.ReportPresence(_workplace.AgentSipUri, 3500);
            var (session, call) = await _workplace.CustomerCallsAsync("tel:+31201234567");
            await call.Voice.AcceptAsync();
            _workplace.Centre.Accept(session.CallId);
            // Waits until the session manager shows this call with an agent address, so the call
            // is known to be the user's own before supervision is asked.
            Assert.True(await AgentWorkplace.EventuallyAsync(() => _workplace.Core.SessionManager.Sessions.Any(s => s.CallId == session.CallId && s.AgentSipAddress != null), _timeout));

            await supervisorService.SuperviseCall(session.CallId, SupervisorCommandState.Listen);

            Assert.Empty(_workplace.Centre.SupervisorLegs);
            Assert.Null(autoAnswer.SupervisorConversationId);
            Assert.Contains(ProgramStrings.Supervisor_OwnCall, Texts());
        }

        /// <summary>
        /// As App registers and starts them, and the Locator gives the selected contact centre.
        /// </summary>
        private (AutoAnswerService, SupervisorService) StartServices()
        {
            TestServices.Set<IIdentityService>(new SnapperIdentityService(_workplace.Core, ClientType.Skype4Business, _workplace.Configuration));
            TestServices.Set<ISessionManager>(_workplace.Core.SessionManager);
            var autoAnswer = new AutoAnswerService();
            TestServices.Set(autoAnswer);
            autoAnswer.Init();
            var supervisorService = new SupervisorService(_workplace.Core);
            supervisorService.Init();
            supervisorService.ConfigureUcc(_workplace.UccManager);
            return (autoAnswer, supervisorService);
        }

        private List<string> Texts()
        {
            return _notices.Select(n => n.Text).ToList();
        }
    }
}
