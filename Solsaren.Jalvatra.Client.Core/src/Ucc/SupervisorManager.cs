/*
 * Gives the Core's supervisor calls and events over all added contact centres. The two calls go to
 * the selected contact centre's supervisor manager and fail with InvalidOperationException while
 * none is selected. Attach relays each contact centre's two supervisor events through Relay, with
 * no check of the selection, until Detach unhooks them.
 */
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// A supervisor joins calls at the selected contact centre. Its answers are raised from every
    /// contact centre, so a supervision begun before the selection changed still hears its end.
    /// </summary>
    internal class SupervisorManager : UccManagerAggregate, ISupervisorManager
    {
        /// <summary>
        /// Because fromSelectedOnly is false, Relay's handler passes an event on whichever contact
        /// centre is selected when it arrives.
        /// </summary>
        public SupervisorManager(Core core) : base(core, fromSelectedOnly: false)
        {
        }

        public event EventHandler<SupervisorEventArgs> UccSupervisorReceived;

        public event EventHandler<DialogueSupervisorEndedEventArgs> UccDialogueSupervisorEnded;

        public async Task<SupervisorCallback> SupervisorInitAsync(string supervisorUri, string callId, SupervisorClientType clientType)
        {
            return await Target.SupervisorManager.SupervisorInitAsync(supervisorUri, callId, clientType);
        }

        public async Task<SupervisorCallback> SupervisorStateAsync(string correlationId, string conversationId, SupervisorCommandState state, string newConversationId)
        {
            return await Target.SupervisorManager.SupervisorStateAsync(correlationId, conversationId, state, newConversationId);
        }

        protected override void Subscribe(IUccManager uccManager)
        {
            var supervisorManager = uccManager.SupervisorManager;
            // A contact centre without a supervisor manager gets no relays, so its unhook list
            // stays empty and Detach has nothing to undo.
            if (supervisorManager == null)
            {
                return;
            }

            Relay<SupervisorEventArgs>(uccManager, h => supervisorManager.UccSupervisorReceived += h, h => supervisorManager.UccSupervisorReceived -= h, () => UccSupervisorReceived);
            Relay<DialogueSupervisorEndedEventArgs>(uccManager, h => supervisorManager.UccDialogueSupervisorEnded += h, h => supervisorManager.UccDialogueSupervisorEnded -= h, () => UccDialogueSupervisorEnded);
        }
    }
}
