using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// One contact centre (UCC) and its hub connections: the attendant service (agents, calls) and
    /// the dashboard service (statistics). It is initialised, connected and started, then the
    /// agent is registered on it. Its managers hold this contact centre's agents, calls and
    /// statistics; the Core gathers them over all contact centres.
    /// </summary>
    public interface IUccManager
    {
        /// <summary>
        /// Raised by the manager's hub connections; the sender is the IConnectionService (an
        /// IAttendantService or IDashboardService) whose state changed.
        /// </summary>
        event EventHandler<StateChangedEventArgs> StateChanged;

        event EventHandler<HubConnectionTimedOutEventArgs> HubConnectionTimedOutEvent;

        event EventHandler<UccDisplayNameEventArgs> UccDisplayNameChangedEvent;

        event EventHandler<AgentStateEventArgs> AgentStateChanged;

        /// <summary>
        /// A call is being offered to an agent (hunting).
        /// </summary>
        event EventHandler<CurrentlyHuntingEventArgs> HuntEvent;

        event EventHandler<OutboundInterceptedEventArgs> OutboundInterceptedEvent;

        string Name { get; }

        string DisplayName { get; }

        string AttendantServiceUrl { get; }

        string DashboardServiceUrl { get; }

        State AttendantServiceState { get; }

        State DashboardServiceState { get; }

        UccRole Role { get; }

        bool Formal { get; }

        bool Active { get; }

        /// <summary>
        /// The contact centre's time minus local time.
        /// </summary>
        TimeSpan OffSet { get; }

        string DCISkill { get; }

        void SetDCISkill(string dciSkill);

        Task InitAsync();

        Task ConnectAsync();

        Task StartAsync(CancellationToken cancellationToken);

        Task RegisterConnection();

        Task RegisterAgent(string agentSipUri);

        /// <summary>
        /// Asks for the agent's state; the answer comes as AgentStateChanged.
        /// </summary>
        Task AgentStateAsync(string agentSipUri);

        /// <summary>
        /// Asks for the contact centre's state; the answers come as the manager's events.
        /// </summary>
        Task UccState();

        Task<AgentStateEventCallback> AgentLogonAsync(string agentSipUri, bool force);

        Task<AgentStateEventCallback> AgentLogoffAsync(string agentSipUri, bool force);

        Task UpdateAgentPresenceAsync(string agentSipUri, AgentPresence agentPresence);

        IAgentManager AgentManager { get; }

        IQueueManager QueueManager { get; }

        ISessionManager SessionManager { get; }

        IStatisticsManager StatisticsManager { get; }

        IReasonCodeManager ReasonCodeManager { get; }

        IWrapUpManager WrapUpManager { get; }

        ISupervisorManager SupervisorManager { get; }

        ICallOnBehalfManager CallOnBehalfManager { get; }

        IDciManager DciManager { get; }

        IEmailStateManager EmailStateManager { get; }

        /// <summary>
        /// The further contact centres this one announces to the agent.
        /// </summary>
        Task<IEnumerable<UccManagerInfo>> DiscoverAsync(string agentSipUri);

        /// <summary>
        /// Connects the hubs again with a new access token.
        /// </summary>
        Task UpdateConnectionAsync(SecurityMessage securityMessage, string agentSipUri);
    }
}
