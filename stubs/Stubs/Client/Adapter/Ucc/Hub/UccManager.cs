// Stand-in for the contact-centre (UCC) manager of the hub adapter: one contact centre, reached over its
// attendant hub (agents, calls, presence) and dashboard hub (queues, sessions, statistics), whose addresses are
// the hubs of the UccManagerInfo's services. The hubs are served by the stand-in contact centre opened at that
// address (ContactCentre.Open); every call is answered from its state and its changes come back as this
// manager's events and those of its per-contact-centre managers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    /// <summary>
    /// Passes each request to the contact centre behind the attendant or dashboard hub connection
    /// through Call, which runs the work at once and returns any thrown exception as a faulted task
    /// instead of throwing it; CallLater first yields, so its answer comes after the caller has
    /// gone on. The hub connections report back through the On… methods, which update this
    /// manager's state and raise its events. Cancelling the constructor's token calls Stop on both
    /// hubs, and so does cancelling the StartAsync token once the hubs have started.
    /// </summary>
    public class UccManager : IUccManager
    {
        private static readonly Logger _log = new Logger(nameof(UccManager));

        private readonly CancellationToken _token;

        public UccManager(UccManagerInfo uccManagerInfo, CancellationToken token, SecurityMessage securityMessage)
        {
            Info = uccManagerInfo ?? throw new ArgumentNullException(nameof(uccManagerInfo));
            SecurityMessage = securityMessage;
            _token = token;

            Attendant = new AttendantHubConnection(this, Info.Services.FirstOrDefault(s => s.ServiceInfoType == ServiceInfoType.CallControl));
            Dashboard = new DashboardHubConnection(this, Info.Services.FirstOrDefault(s => s.ServiceInfoType == ServiceInfoType.Dashboard));

            Agents = new UccAgentManager(this);
            Queues = new UccQueueManager(this);
            Sessions = new UccSessionManager(this);
            Statistics = new UccStatisticsManager(this);
            ReasonCodes = new UccReasonCodeManager(this);
            WrapUp = new UccWrapUpManager(this);
            Supervisor = new UccSupervisorManager(this);
            CallOnBehalf = new UccCallOnBehalfManager(this);
            DciManager = new UccDciManager(this);
            EmailStates = new UccEmailStateManager(this);

            token.Register(Stop);
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public event EventHandler<HubConnectionTimedOutEventArgs> HubConnectionTimedOutEvent;

        public event EventHandler<UccDisplayNameEventArgs> UccDisplayNameChangedEvent;

        public event EventHandler<AgentStateEventArgs> AgentStateChanged;

        public event EventHandler<CurrentlyHuntingEventArgs> HuntEvent;

        public event EventHandler<OutboundInterceptedEventArgs> OutboundInterceptedEvent;

        public string Name => Info.Name;

        public string DisplayName { get; private set; }

        public string AttendantServiceUrl => Attendant.Url;

        public string DashboardServiceUrl => Dashboard.Url;

        public State AttendantServiceState => Attendant.State;

        public State DashboardServiceState => Dashboard.State;

        public UccRole Role { get; private set; }

        public bool Formal { get; private set; }

        public bool Active { get; private set; }

        /// <summary>
        /// The contact centre sends its times in UTC; this turns them into local time.
        /// </summary>
        public TimeSpan OffSet => (Attendant.Centre ?? Dashboard.Centre)?.UtcOffset ?? TimeSpan.Zero;

        public string DCISkill { get; private set; }

        public IAgentManager AgentManager => Agents;

        public IQueueManager QueueManager => Queues;

        public ISessionManager SessionManager => Sessions;

        public IStatisticsManager StatisticsManager => Statistics;

        public IReasonCodeManager ReasonCodeManager => ReasonCodes;

        public IWrapUpManager WrapUpManager => WrapUp;

        public ISupervisorManager SupervisorManager => Supervisor;

        public ICallOnBehalfManager CallOnBehalfManager => CallOnBehalf;

        public IDciManager DciManager { get; }

        public IEmailStateManager EmailStateManager => EmailStates;

        internal UccManagerInfo Info { get; }

        internal UccAgentManager Agents { get; }

        internal UccQueueManager Queues { get; }

        internal UccSessionManager Sessions { get; }

        internal UccStatisticsManager Statistics { get; }

        internal UccReasonCodeManager ReasonCodes { get; }

        internal UccWrapUpManager WrapUp { get; }

        internal UccSupervisorManager Supervisor { get; }

        internal UccCallOnBehalfManager CallOnBehalf { get; }

        internal UccEmailStateManager EmailStates { get; }

        internal SecurityMessage SecurityMessage { get; private set; }

        internal AttendantHubConnection Attendant { get; }

        internal DashboardHubConnection Dashboard { get; }

        internal bool IsStarted { get; private set; }

        /// <summary>
        /// How long the hubs take to start after StartAsync begins; until then they stay connected (CanRegister).
        /// </summary>
        internal static readonly TimeSpan StartDelay = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// The agent registered over this manager's attendant hub.
        /// </summary>
        internal string AgentSipUri { get; private set; }

        public void SetDCISkill(string dciSkill)
        {
            DCISkill = dciSkill;
        }

        public Task InitAsync()
        {
            return Call(() =>
            {
                if (!_token.IsCancellationRequested)
                {
                    Attendant.Authorize();
                    Dashboard.Authorize();
                }
            });
        }

        public Task ConnectAsync()
        {
            return Call(() =>
            {
                if (!_token.IsCancellationRequested)
                {
                    Attendant.Connect();
                    Dashboard.Connect();
                }
            });
        }

        /// <summary>
        /// The hubs run until the token is cancelled; a lost hub comes back while they run. As a real hub does,
        /// they start a while after they are asked to (StartDelay), and run when this returns.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            await Task.Delay(StartDelay);
            await Call(() =>
            {
                if (_token.IsCancellationRequested || cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                IsStarted = true;
                Attendant.Start();
                Dashboard.Start();
                cancellationToken.Register(Stop);
            });
        }

        public Task RegisterConnection()
        {
            return CallLater(() => Attendant.Require().RegisterConnection(Attendant));
        }

        public Task RegisterAgent(string agentSipUri)
        {
            return Call(() =>
            {
                Attendant.Require().RegisterAgent(Attendant, agentSipUri);
                AgentSipUri = agentSipUri;
            });
        }

        public Task AgentStateAsync(string agentSipUri)
        {
            return Call(() => Attendant.Require().AgentState(Attendant, agentSipUri));
        }

        public Task UccState()
        {
            return Call(() =>
            {
                Dashboard.Require().UccState(Dashboard);
                Dashboard.Start();
            });
        }

        public Task<AgentStateEventCallback> AgentLogonAsync(string agentSipUri, bool force)
        {
            return Call(() => Attendant.Require().Logon(agentSipUri));
        }

        public Task<AgentStateEventCallback> AgentLogoffAsync(string agentSipUri, bool force)
        {
            return Call(() => Attendant.Require().Logoff(agentSipUri, force));
        }

        public Task UpdateAgentPresenceAsync(string agentSipUri, AgentPresence agentPresence)
        {
            return Call(() => Attendant.Require().UpdatePresence(agentSipUri, agentPresence));
        }

        /// <summary>
        /// The contact centres this one announces to the agent.
        /// </summary>
        public Task<IEnumerable<UccManagerInfo>> DiscoverAsync(string agentSipUri)
        {
            return Call<IEnumerable<UccManagerInfo>>(() => Attendant.Require().Discover(agentSipUri, Info));
        }

        /// <summary>
        /// Connects the hubs again with the new token and registers the agent again.
        /// </summary>
        public Task UpdateConnectionAsync(SecurityMessage securityMessage, string agentSipUri)
        {
            return Call(() =>
            {
                SecurityMessage = securityMessage;
                Attendant.Reconnect();
                Dashboard.Reconnect();

                if (!string.IsNullOrEmpty(agentSipUri) && Attendant.Centre != null)
                {
                    Attendant.Centre.RegisterConnection(Attendant);
                    Attendant.Centre.RegisterAgent(Attendant, agentSipUri);
                    AgentSipUri = agentSipUri;
                }
            });
        }

        internal static Task Call(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        internal static Task<T> Call<T>(Func<T> function)
        {
            try
            {
                return Task.FromResult(function());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        /// <summary>
        /// A call answered after its caller has gone on, as a real hub answers a while later.
        /// </summary>
        internal static async Task CallLater(Action action)
        {
            await Task.Yield();
            await Call(action);
        }

        internal void OnStateChanged(HubConnection hub, State oldState, State newState)
        {
            _log.Debug($"{Name} {hub.Name} {oldState} -> {newState}");
            StateChanged?.Invoke(hub, new StateChangedEventArgs(oldState, newState));
        }

        internal void OnHubConnectionTimedOut(HubConnection hub, HubConnectionTimedOutState timedOutState)
        {
            _log.Info($"{Name} {hub.Name} {hub.Url} {timedOutState}");
            HubConnectionTimedOutEvent?.Invoke(this, new HubConnectionTimedOutEventArgs(hub.Name, hub.Url, timedOutState));
        }

        internal void OnDisplayName(string displayName)
        {
            if (DisplayName != displayName)
            {
                DisplayName = displayName;
                UccDisplayNameChangedEvent?.Invoke(this, new UccDisplayNameEventArgs(Name, displayName));
            }
        }

        internal void OnAgentState(Agent agent)
        {
            Role = agent.Roles;
            Formal = agent.Formal;
            Active = agent.Active;
            AgentStateChanged?.Invoke(this, new AgentStateEventArgs(agent.Formal, agent.Active, agent.Roles));
        }

        internal void OnHunt(string callId, string audioSessionCorrelationId, string agentSipUri)
        {
            HuntEvent?.Invoke(this, new CurrentlyHuntingEventArgs(callId, audioSessionCorrelationId, agentSipUri));
        }

        internal void OnOutboundIntercepted(Session session)
        {
            OutboundInterceptedEvent?.Invoke(this, new OutboundInterceptedEventArgs(session.CallId, session.AudioSessionCorrelationId, session.AgentSipAddress));
        }

        private void Stop()
        {
            IsStarted = false;
            Attendant.Stop();
            Dashboard.Stop();
        }
    }
}
