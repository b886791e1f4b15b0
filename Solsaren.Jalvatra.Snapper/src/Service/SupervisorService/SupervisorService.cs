/*
 * Lets a supervisor act on other agents' calls in two ways: taking a call over by transferring it
 * to the supervisor's own SIP address, and starting or changing supervision through the core
 * supervisor manager. Sessions are kept in a local list keyed by call id. A command either starts
 * a session or requests a new state, and server events update the state and resend any request
 * that is still pending. Sessions are dropped when the supervisor's conversation disconnects or
 * the server ends supervision. Init and ConfigureUcc must run before commands. Outcomes reach the
 * UI as header notifications.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Core;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using GuiEnums = Solsaren.Jalvatra.Client.GUI.Components.Enum;

namespace Solsaren.Jalvatra.Snapper.Service.SupervisorService
{
    public class SupervisorService
    {
        private static readonly Logger _log = new Logger(nameof(SupervisorService));

        private IIdentityService _identityService;
        private IUccManager _uccManager;
        private AutoAnswerService _autoAnswerService;
        private ConversationService _conversationService;
        /// <summary>
        /// Looked up by CorrelationId, which is the supervised call id. On removal, entries are
        /// also matched by NewConversationId.
        /// </summary>
        private readonly List<SupervisorSession> _supervisorSessions;
        private ISessionManager _sessionManager;
        private Core _core;

        public SupervisorService(Core core)
        {
            _log.Debug("ctor");
            _supervisorSessions = new List<SupervisorSession>();
            _core = core;

            _core.SupervisorManager.UccSupervisorReceived += OnUccSupervisorReceived;
            _core.SupervisorManager.UccDialogueSupervisorEnded += OnUccDialogueSupervisorEnded;
        }

        /// <summary>
        /// Stays false until Init has resolved the identity service, so before then SupervisorUri
        /// is empty and TakeCall returns without doing anything.
        /// </summary>
        private bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;
        private string SupervisorUri => IsLoggedOn ? _identityService.AgentSipUri : string.Empty;

        /// <summary>
        /// A client counts as Mobile only when it is logged on and its type is not Definitive. A
        /// logged-off client falls back to Primary.
        /// </summary>
        private SupervisorClientType SupervisorClientType =>
            IsLoggedOn && _identityService.ClientType != ClientType.Definitive
                ? SupervisorClientType.Mobile
                : SupervisorClientType.Primary;

        public void Init()
        {
            _identityService = Ioc.Default.GetRequiredService<IIdentityService>();

            _conversationService = Ioc.Default.GetRequiredService<ConversationService>();
            _conversationService.RegisterOnModalityDisconnected(OnSupervisorDisconnect);

            _autoAnswerService = Ioc.Default.GetRequiredService<AutoAnswerService>();
            _sessionManager = Ioc.Default.GetRequiredService<ISessionManager>();
        }

        /// <summary>
        /// A null manager is ignored, so any earlier manager stays in place. SuperviseCall reads
        /// its Name, so this must be configured first.
        /// </summary>
        public void ConfigureUcc(IUccManager uccManager)
        {
            if (uccManager == null)
            {
                return;
            }

            _uccManager = uccManager;
        }

        public async Task TakeCall(string callId)
        {
            if (string.IsNullOrEmpty(callId) || string.IsNullOrEmpty(SupervisorUri))
            {
                return;
            }

            // The call must be among the core's current sessions. The transfer target is the
            // supervisor's own URI, which makes it a self-transfer.
            ISession callSession = _core.SessionManager.Sessions.FirstOrDefault(s => s.CallId.Equals(callId));
            if (callSession != null)
            {
                try
                {
                    await _core.SessionManager.TransferSession(callId, SupervisorUri);
                    SendNotification(Resources.Properties.Resources.Calls_Selftransfer);
                }
                catch (Exception ex)
                {
                    _log.Error("TakeCall error", ex);
                    SendNotification(Resources.Properties.Resources.Calls_SelftransferFailed);
                }
            }
            else
            {
                SendNotification(
                    Resources.Properties.Resources.Calls_CallNotFound,
                    GuiEnums.NotificationType.Error);
            }
        }

        public async Task SuperviseCall(string callId, SupervisorCommandState state)
        {
            // All precondition failures produce the same generic failure notification, and nothing
            // is sent to the server.
            if (string.IsNullOrEmpty(callId) ||
                string.IsNullOrEmpty(_uccManager.Name) ||
                string.IsNullOrEmpty(SupervisorUri) ||
                state == SupervisorCommandState.Unknown)
            {
                SendNotification(Resources.Properties.Resources.Supervisor_Failed, GuiEnums.NotificationType.Error);
                return;
            }

            SupervisorSession supervisorSession =
                _supervisorSessions.FirstOrDefault(s => s.CorrelationId.Equals(callId));
            if (supervisorSession == null)
            {
                await SupervisorInitAsync(callId, state);
                return;
            }

            // An entry still in Unknown either never got a server event or got Unknown back, so it
            // is discarded and initialisation starts over.
            if (supervisorSession.State == SupervisorCommandState.Unknown)
            {
                _supervisorSessions.Remove(supervisorSession);
                SendNotification(Resources.Properties.Resources.Supervisor_Init, GuiEnums.NotificationType.Warning);
                await SupervisorInitAsync(callId, state);
            }
            else if (supervisorSession.State == state)
            {
                SendNotification(
                    $"{Resources.Properties.Resources.Supervisor_AlreadyInState}: {supervisorSession.State}",
                    GuiEnums.NotificationType.Warning);
            }
            else
            {
                // The requested state is stored before sending, because OnUccSupervisorReceived
                // compares each reported state against it.
                supervisorSession.RequestedState = state;
                await SupervisorStateAsync(supervisorSession);
            }
        }

        private void OnSupervisorDisconnect(ConversationSession session)
        {
            _log.Debug($"{nameof(OnSupervisorDisconnect)} {session.ConversationSessionData.ConversationId}");
            RemoveSupervisorSession(session.ConversationSessionData.ConversationId);
        }

        /// <summary>
        /// This is an async void event handler. SupervisorStateAsync catches its own errors, so
        /// failures show up as notifications and are not thrown. Events for unknown correlation ids
        /// are ignored.
        /// </summary>
        private async void OnUccSupervisorReceived(object sender, SupervisorEventArgs args)
        {
            _log.Debug(
                $"{nameof(OnUccSupervisorReceived)} {args.UccName} {args.SupervisorUri} {args.CorrelationId} {args.ConversationId} {args.State}");
            SupervisorSession supervisorSession =
                _supervisorSessions.FirstOrDefault(s => s.CorrelationId.Equals(args.CorrelationId));
            if (supervisorSession == null)
            {
                return;
            }

            // Only the first event's conversation id is kept. Later state requests and session
            // removal use it.
            if (string.IsNullOrEmpty(supervisorSession.NewConversationId))
            {
                supervisorSession.NewConversationId = args.ConversationId;
            }

            supervisorSession.State = args.State;

            // A known state that differs from the requested one triggers a new request. For
            // example, if a session is created asking for state A and the server reports B, A is
            // requested again; once the server reports A, the "supervising" notice is shown.
            if (args.State != supervisorSession.RequestedState && args.State != SupervisorCommandState.Unknown)
            {
                await SupervisorStateAsync(supervisorSession);
            }
            else if (args.State == SupervisorCommandState.Unknown)
            {
                SendNotification(Resources.Properties.Resources.Supervisor_InitFailed, GuiEnums.NotificationType.Error);
            }
            else
            {
                SendNotification(
                    $"{Resources.Properties.Resources.Supervisor_Supervising}, {supervisorSession.State}");
            }
        }

        private void OnUccDialogueSupervisorEnded(object sender, DialogueSupervisorEndedEventArgs args)
        {
            _log.Debug($"{nameof(OnUccDialogueSupervisorEnded)} {args.DialogueId}");
            RemoveSupervisorSession(args.DialogueId);
        }

        private async Task SupervisorInitAsync(string callId, SupervisorCommandState state)
        {
            ISession session = _sessionManager.Sessions.FirstOrDefault(s => s.CallId.Equals(callId));
            // Supervising one's own call is refused. If the call is not found locally,
            // initialisation still goes ahead.
            if (session != null && session.AgentSipAddress.Equals(SupervisorUri, StringComparison.OrdinalIgnoreCase))
            {
                SendNotification(Resources.Properties.Resources.Supervisor_OwnCall, GuiEnums.NotificationType.Warning);
                return;
            }

            SupervisorCallback response = null;
            try
            {
                // A thrown exception is handled the same way as a null response.
                response = await _core.SupervisorManager.SupervisorInitAsync(SupervisorUri, callId,
                    SupervisorClientType);
            }
            catch (Exception ex)
            {
                _log.Error("SupervisorInitAsync error", ex);
                response = null;
            }

            if (response == null)
            {
                SendNotification(Resources.Properties.Resources.Supervisor_InitFailed, GuiEnums.NotificationType.Error);
                return;
            }

            // The new session starts in state Unknown, holding the requested state, until the
            // first server event arrives. Its conversation id is also handed to the conversation
            // and auto-answer services.
            var supervisorSession =
                new SupervisorSession(_uccManager.Name, SupervisorUri, callId, response.ConversationId, state);
            _supervisorSessions.Add(supervisorSession);

            _conversationService.SupervisorConversationId = response.ConversationId;
            _autoAnswerService.SupervisorConversationId = response.ConversationId;
        }

        /// <summary>
        /// Only failure is reported here. Success is confirmed later by OnUccSupervisorReceived.
        /// </summary>
        private async Task SupervisorStateAsync(SupervisorSession supervisorSession)
        {
            SupervisorCallback response = null;
            try
            {
                response = await _core.SupervisorManager.SupervisorStateAsync(supervisorSession.CorrelationId,
                    supervisorSession.ConversationId, supervisorSession.RequestedState,
                    supervisorSession.NewConversationId);
            }
            catch (Exception ex)
            {
                _log.Error("SupervisorStateAsync error", ex);
                response = null;
            }

            if (response == null)
            {
                SendNotification(Resources.Properties.Resources.Supervisor_StateFailed,
                    GuiEnums.NotificationType.Error);
            }
        }

        /// <summary>
        /// The id is either a conversation id from a disconnect or a dialogue id from the server.
        /// Only the first session that matches either id is removed.
        /// </summary>
        private void RemoveSupervisorSession(string id)
        {
            SupervisorSession supervisorSession =
                _supervisorSessions.FirstOrDefault(s =>
                    s.NewConversationId.Equals(id) || s.CorrelationId.Equals(id));
            if (supervisorSession != null)
            {
                _supervisorSessions.Remove(supervisorSession);
                SendNotification(Resources.Properties.Resources.Supervisor_StoppedSupervising);
            }
        }

        /// <summary>
        /// Without a type, the notification is sent as Unknown, which the success messages rely on.
        /// </summary>
        private void SendNotification(string msg,
            GuiEnums.NotificationType type = GuiEnums.NotificationType.Unknown)
        {
            var notification = new HeaderNotificationMessage(type, msg);
            WeakReferenceMessenger.Default.Send(notification);
        }
    }

    /// <summary>
    /// Tracks one supervised call. CorrelationId is the call id, ConversationId comes from the init
    /// response, NewConversationId is filled from the first server event, and State holds the last
    /// reported state, compared against RequestedState.
    /// </summary>
    public class SupervisorSession
    {
        public SupervisorSession(string uccName, string supervisorUri, string correlationId, string conversationId,
            SupervisorCommandState requestedState)
        {
            UccName = uccName;
            SupervisorUri = supervisorUri;
            CorrelationId = correlationId;
            ConversationId = conversationId;
            RequestedState = requestedState;
            NewConversationId = string.Empty;
            State = SupervisorCommandState.Unknown;
        }

        public string UccName { get; private set; }
        public string SupervisorUri { get; private set; }
        public string CorrelationId { get; private set; }
        public string ConversationId { get; private set; }
        public string NewConversationId { get; set; }
        public SupervisorCommandState State { get; set; }
        public SupervisorCommandState RequestedState { get; set; }
    }
}
