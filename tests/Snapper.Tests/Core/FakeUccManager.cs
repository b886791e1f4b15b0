/*
 * Stands in for a contact centre the Core can add: a name plus agent, session and call-on-behalf
 * managers that record each call as a line in a list the test owns. Each sub-manager keeps a
 * reference to its FakeUccManager, so its log line carries that centre's name. The typed accessors
 * let tests reach the lists and the event-raising helpers. DiscoverAsync and UpdateConnectionAsync
 * also log; the other members throw NotImplementedException, and the centre's own events are never
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Snapper.Tests.Core
{
    /// <summary>
    /// A contact centre as far as the Core uses it: its name, its managers, discovery and
    /// reconnect. Calls are written to Calls as "what uccName arguments".
    /// </summary>
    internal sealed class FakeUccManager : IUccManager
    {
        /// <summary>
        /// The managers are built after Name and Calls are set and receive this instance, so their
        /// log lines read both from it.
        /// </summary>
        public FakeUccManager(string name, List<string> calls)
        {
            Name = name;
            Calls = calls;
            AgentManager = new FakeAgentManager(this);
            SessionManager = new FakeSessionManager();
            CallOnBehalfManager = new FakeCallOnBehalfManager(this);
        }

        /// <summary>
        /// Supplied by the test and usually shared by both centres, so lines from A and B
        /// interleave in call order.
        /// </summary>
        public List<string> Calls { get; }

        /// <summary>
        /// DiscoverAsync returns this very list; it stays empty unless a test fills it.
        /// </summary>
        public List<UccManagerInfo> Announced { get; } = new List<UccManagerInfo>();

        public string Name { get; }

        public IAgentManager AgentManager { get; }

        public ISessionManager SessionManager { get; }

        public ICallOnBehalfManager CallOnBehalfManager { get; }

        /// <summary>
        /// These casts back to the fake types give tests the List properties and the Raise helpers;
        /// they hold because the constructor always assigns the fakes.
        /// </summary>
        public FakeAgentManager Agents => (FakeAgentManager)AgentManager;

        public FakeSessionManager Sessions => (FakeSessionManager)SessionManager;

        public FakeCallOnBehalfManager Endpoints => (FakeCallOnBehalfManager)CallOnBehalfManager;

        /// <summary>
        /// Only three managers are modelled; the rest return null.
        /// </summary>
        public IQueueManager QueueManager => null;

        public IStatisticsManager StatisticsManager => null;

        public IReasonCodeManager ReasonCodeManager => null;

        public IWrapUpManager WrapUpManager => null;

        public ISupervisorManager SupervisorManager => null;

        public IDciManager DciManager => null;

        public IEmailStateManager EmailStateManager => null;

        public Task<IEnumerable<UccManagerInfo>> DiscoverAsync(string agentSipUri)
        {
            Calls.Add($"Discover {Name} {agentSipUri}");
            // The returned sequence is the Announced list itself, not a copy.
            return Task.FromResult<IEnumerable<UccManagerInfo>>(Announced);
        }

        public Task UpdateConnectionAsync(SecurityMessage securityMessage, string agentSipUri)
        {
            // Logs the access token from the message, so a test sees which token reached which
            // centre.
            Calls.Add($"UpdateConnection {Name} {securityMessage.AccessToken} {agentSipUri}");
            return Task.CompletedTask;
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<HubConnectionTimedOutEventArgs> HubConnectionTimedOutEvent;
        public event EventHandler<UccDisplayNameEventArgs> UccDisplayNameChangedEvent;
        public event EventHandler<AgentStateEventArgs> AgentStateChanged;
        public event EventHandler<CurrentlyHuntingEventArgs> HuntEvent;
        public event EventHandler<OutboundInterceptedEventArgs> OutboundInterceptedEvent;
        /// <summary>
        /// Unmodelled members throw NotImplementedException, so a test fails at once if one of them
        /// is reached.
        /// </summary>
        public string DisplayName => throw new NotImplementedException();
        public string AttendantServiceUrl => throw new NotImplementedException();
        public string DashboardServiceUrl => throw new NotImplementedException();
        public State AttendantServiceState => throw new NotImplementedException();
        public State DashboardServiceState => throw new NotImplementedException();
        public UccRole Role => throw new NotImplementedException();
        public bool Formal => throw new NotImplementedException();
        public bool Active => throw new NotImplementedException();
        public TimeSpan OffSet => throw new NotImplementedException();
        public string DCISkill => throw new NotImplementedException();
        public void SetDCISkill(string dciSkill) => throw new NotImplementedException();
        public Task InitAsync() => throw new NotImplementedException();
        public Task ConnectAsync() => throw new NotImplementedException();
        public Task StartAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task RegisterConnection() => throw new NotImplementedException();
        public Task RegisterAgent(string agentSipUri) => throw new NotImplementedException();
        public Task AgentStateAsync(string agentSipUri) => throw new NotImplementedException();
        public Task UccState() => throw new NotImplementedException();
        public Task<AgentStateEventCallback> AgentLogonAsync(string agentSipUri, bool force) => throw new NotImplementedException();
        public Task<AgentStateEventCallback> AgentLogoffAsync(string agentSipUri, bool force) => throw new NotImplementedException();
        public Task UpdateAgentPresenceAsync(string agentSipUri, AgentPresence agentPresence) => throw new NotImplementedException();
    }

    internal sealed class FakeAgentManager : IAgentManager
    {
        private readonly FakeUccManager _uccManager;

        public FakeAgentManager(FakeUccManager uccManager)
        {
            _uccManager = uccManager;
        }

        public event EventHandler<AgentEventArgs> AgentAdded;

        public event EventHandler<AgentEventArgs> AgentRemoved;

        /// <summary>
        /// Agents returns this same list, which is why a test can check the Core's agent list with
        /// Assert.Same.
        /// </summary>
        public List<IAgent> List { get; } = new List<IAgent>();

        public IEnumerable<IAgent> Agents => List;

        /// <summary>
        /// The event carries the owning centre's name and the list; with no handler attached, the
        /// call does nothing.
        /// </summary>
        public void RaiseAdded() => AgentAdded?.Invoke(this, new AgentEventArgs(_uccManager.Name, List));

        public Task SetRemotePresenceAsync(string agentUri, int presenceState)
        {
            _uccManager.Calls.Add($"SetRemotePresence {_uccManager.Name} {agentUri} {presenceState}");
            return Task.CompletedTask;
        }

        public Task<IEnumerable<IAgent>> GetAgentsAsync(string sipUri, bool fromServer) => throw new NotImplementedException();
    }

    /// <summary>
    /// The session fake has no back-reference to its centre, and TransferSession is not modelled.
    /// </summary>
    internal sealed class FakeSessionManager : ISessionManager
    {
        public event EventHandler<SessionEventArgs> UccSessionAdded;

        public event EventHandler<SessionEventArgs> UccSessionRemoved;

        public List<ISession> List { get; } = new List<ISession>();

        public IEnumerable<ISession> Sessions => List;

        /// <summary>
        /// Unlike the agent fake, the centre name is a parameter, so a test states which centre the
        /// session event claims to come from.
        /// </summary>
        public void RaiseAdded(string uccName) => UccSessionAdded?.Invoke(this, new SessionEventArgs(uccName, List));

        public Task TransferSession(string callId, string targetUri) => throw new NotImplementedException();
    }

    internal sealed class FakeCallOnBehalfManager : ICallOnBehalfManager
    {
        private readonly FakeUccManager _uccManager;

        public FakeCallOnBehalfManager(FakeUccManager uccManager)
        {
            _uccManager = uccManager;
        }

        public event EventHandler<UccEndpointsEventArgs> UccEndpointsAdded;
        public event EventHandler<UccEndpointsEventArgs> UccEndpointsRemoved;
        public event EventHandler<ActiveUccEndpointEventArgs> ActiveUccEndpointChanged;

        public List<IUccEndpoint> List { get; } = new List<IUccEndpoint>();

        public IEnumerable<IUccEndpoint> Endpoints => List;

        public Task GetEndpointsAsync(IUccManager uccManager, string agentSipUri)
        {
            // Logs the owner's name and then the passed manager's name; in the Core test both are
            // B.
            _uccManager.Calls.Add($"GetEndpoints {_uccManager.Name} {uccManager.Name} {agentSipUri}");
            return Task.CompletedTask;
        }

        public Task SetActiveEndpointAsync(string loginUri, IUccEndpoint endpoint)
        {
            // Logs the endpoint's Uri, so the line shows which endpoint was activated on which
            // centre.
            _uccManager.Calls.Add($"SetActiveEndpoint {_uccManager.Name} {loginUri} {endpoint.Uri}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// An endpoint whose LineUri and DisplayName repeat Uri; UccName is the value the Core test
    /// expects calls to be routed by.
    /// </summary>
    internal sealed class FakeEndpoint : IUccEndpoint
    {
        public FakeEndpoint(string uccName, string uri)
        {
            UccName = uccName;
            Uri = uri;
        }

        public string UccName { get; }
        public string Uri { get; }
        public string LineUri => Uri;
        public string DisplayName => Uri;
        public bool Enabled => true;
        public bool Active => false;
    }
}
