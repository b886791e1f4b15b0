// Stand-in for the supervisor manager of one contact centre of the contact-centre (UCC) hub adapter: a supervisor
// joins an agent's call of a stand-in contact centre (ContactCentre) on a leg of its own and changes its mode; the
// contact centre reports the leg's state and its end to the supervisor registered over this manager.
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccSupervisorManager : ISupervisorManager
    {
        private readonly UccManager _owner;

        internal UccSupervisorManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<SupervisorEventArgs> UccSupervisorReceived;

        public event EventHandler<DialogueSupervisorEndedEventArgs> UccDialogueSupervisorEnded;

        /// <summary>
        /// The contact centre calls the supervisor on a new leg; the callback holds its conversation id.
        /// </summary>
        public Task<SupervisorCallback> SupervisorInitAsync(string supervisorUri, string callId, SupervisorClientType clientType)
        {
            return UccManager.Call(() => _owner.Attendant.Require().SupervisorInit(supervisorUri, callId, clientType));
        }

        public Task<SupervisorCallback> SupervisorStateAsync(string correlationId, string conversationId, SupervisorCommandState state, string newConversationId)
        {
            return UccManager.Call(() => _owner.Attendant.Require().SupervisorState(correlationId, conversationId, state));
        }

        internal void OnReceived(SupervisorLeg leg, SupervisorCommandState state)
        {
            UccSupervisorReceived?.Invoke(this, new SupervisorEventArgs(_owner.Name, leg.SupervisorSipUri, leg.CallId, leg.ConversationId, state));
        }

        internal void OnEnded(string callId)
        {
            UccDialogueSupervisorEnded?.Invoke(this, new DialogueSupervisorEndedEventArgs(callId));
        }
    }
}
