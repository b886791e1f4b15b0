// Stand-in for a call session of the contact-centre (UCC) hub adapter: a call of a stand-in contact centre
// (ContactCentre) from the queue to the agent, or a call the dashboard describes (CallStateV14). The contact
// centre sends its state as text: WaitingForAgents, Hunting (offered to an agent), Connecting (dialled out),
// Connected, Disconnected.
using System;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.DashboardService.Common.Model.ContextChannel;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class Session : ISession
    {
        public Session(CallStateV14 callState)
        {
            CallId = callState.CallId;
            Skill = callState.Skill;
            CustomerSipAddress = callState.CustomerSipAddress;
            AgentSipAddress = callState.AgentSipAddress;
            InQueueSince = callState.InQueueSince;
            AcceptedSince = callState.AcceptedSince;
            ConnectedSince = callState.ConnectedSince;
        }

        public event EventHandler<SessionStateChanged> SessionStateChanged;

        public string CallId { get; }

        public string Skill { get; }

        public SessionState SessionState => Enum.TryParse<SessionState>(State, true, out var state) ? state : SessionState.UnInitialized;

        /// <summary>
        /// The state as the contact centre sends it.
        /// </summary>
        public string State { get; private set; }

        public string SessionType { get; internal set; }

        public string CustomerSipAddress { get; }

        public string AgentSipAddress { get; internal set; }

        public string AgentDisplayName { get; internal set; }

        public DateTime InQueueSince { get; }

        public DateTime AcceptedSince { get; internal set; }

        /// <summary>
        /// Since when the call is with the contact centre.
        /// </summary>
        public DateTime ConnectedSince { get; }

        /// <summary>
        /// The audio session the contact centre offered the call to the agent in.
        /// </summary>
        internal string AudioSessionCorrelationId { get; set; }

        internal SessionStateChanged SetState(string state)
        {
            var changed = new SessionStateChanged(State, state);
            State = state;
            return changed;
        }

        internal void OnStateChanged(SessionStateChanged changed)
        {
            SessionStateChanged?.Invoke(this, changed);
        }
    }
}
