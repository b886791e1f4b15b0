// Stand-in for the wrap-up manager of one contact centre of the contact-centre (UCC) hub adapter: the dialogue and
// wrap-up (discharge) events a stand-in contact centre (ContactCentre) sends for the agent registered over this
// manager, and the wrap-up calls to it.
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    /// <summary>
    /// Passes wrap-up requests to the contact centre through UccManager.Call and turns the
    /// attendant hub's callbacks into this manager's events; OnDischarge raises
    /// AgentDischargeExtendend when extended is true and AgentDischargeStarted otherwise.
    /// </summary>
    public class UccWrapUpManager : IWrapUpManager
    {
        private readonly UccManager _owner;

        internal UccWrapUpManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<DialogueConnectedEventArgs> DialogueConnected;

        public event EventHandler<DialogueDisconnectedEventArgs> DialogueDisconnected;

        public event EventHandler<AgentDischargeEventArgs> AgentDischargeStarted;

        public event EventHandler<AgentDischargeEventArgs> AgentDischargeExtendend;

        public event EventHandler<AgentDischargeEndedEventArgs> AgentDischargeEnded;

        public event EventHandler<WrapUpEventArgs> WrapUpReceived;

        public Task GetWrapUpTimeAsync(string agentSipUri)
        {
            return UccManager.Call(() => _owner.Attendant.Require().SendWrapUpTime(_owner.Attendant, agentSipUri));
        }

        /// <summary>
        /// time in seconds.
        /// </summary>
        public Task IncreaseWrapUpTimeAsync(string agentSipUri, int time)
        {
            return UccManager.Call(() => _owner.Attendant.Require().IncreaseWrapUp(agentSipUri, time));
        }

        public Task CancelWrapUpAsync(string agentSipUri)
        {
            return UccManager.Call(() => _owner.Attendant.Require().CancelWrapUp(agentSipUri));
        }

        internal void OnDialogueConnected(string agentSipUri, DateTime since, double defaultDischargeTime)
        {
            DialogueConnected?.Invoke(this, new DialogueConnectedEventArgs(_owner.Name, agentSipUri, since, defaultDischargeTime));
        }

        internal void OnDialogueDisconnected(string agentSipUri, DateTime since)
        {
            DialogueDisconnected?.Invoke(this, new DialogueDisconnectedEventArgs(_owner.Name, agentSipUri, since));
        }

        internal void OnDischarge(string agentSipUri, double durationMs, bool extended)
        {
            (extended ? AgentDischargeExtendend : AgentDischargeStarted)?.Invoke(this, new AgentDischargeEventArgs(agentSipUri, durationMs));
        }

        internal void OnDischargeEnded(string agentSipUri, DateTime endedAt)
        {
            AgentDischargeEnded?.Invoke(this, new AgentDischargeEndedEventArgs(agentSipUri, endedAt));
        }

        internal void OnWrapUp(string agentSipUri, double seconds)
        {
            WrapUpReceived?.Invoke(this, new WrapUpEventArgs(_owner.Name, agentSipUri, seconds));
        }
    }
}
