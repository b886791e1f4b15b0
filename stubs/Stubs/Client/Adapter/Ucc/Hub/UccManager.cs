// placeholder, replaced by the contact-centre stand-in
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccManager : IUccManager
    {
        public UccManager(UccManagerInfo uccManagerInfo, CancellationToken token, SecurityMessage securityMessage)
        {
            throw new NotImplementedException();
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<HubConnectionTimedOutEventArgs> HubConnectionTimedOutEvent;
        public event EventHandler<UccDisplayNameEventArgs> UccDisplayNameChangedEvent;
        public event EventHandler<AgentStateEventArgs> AgentStateChanged;
        public event EventHandler<CurrentlyHuntingEventArgs> HuntEvent;
        public event EventHandler<OutboundInterceptedEventArgs> OutboundInterceptedEvent;

        public string Name => throw new NotImplementedException();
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

        public IAgentManager AgentManager => throw new NotImplementedException();
        public IQueueManager QueueManager => throw new NotImplementedException();
        public ISessionManager SessionManager => throw new NotImplementedException();
        public IStatisticsManager StatisticsManager => throw new NotImplementedException();
        public IReasonCodeManager ReasonCodeManager => throw new NotImplementedException();
        public IWrapUpManager WrapUpManager => throw new NotImplementedException();
        public ISupervisorManager SupervisorManager => throw new NotImplementedException();
        public ICallOnBehalfManager CallOnBehalfManager => throw new NotImplementedException();
        public IDciManager DciManager => throw new NotImplementedException();
        public IEmailStateManager EmailStateManager => throw new NotImplementedException();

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
        public Task<IEnumerable<UccManagerInfo>> DiscoverAsync(string agentSipUri) => throw new NotImplementedException();
        public Task UpdateConnectionAsync(SecurityMessage securityMessage, string agentSipUri) => throw new NotImplementedException();
    }
}
