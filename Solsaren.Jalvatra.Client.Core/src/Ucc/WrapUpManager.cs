/*
 * Gives the Core's wrap-up calls and events over all added contact centres. The three calls go to
 * the selected contact centre's wrap-up manager and fail with InvalidOperationException while none
 * is selected. Attach relays each contact centre's six wrap-up events through Relay, which checks
 * on every event whether its contact centre is the selected one. The listeners therefore hear only
 * the selected contact centre, even after the selection changes.
 */
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// The agent's calls and wrap-up time at the selected contact centre.
    /// </summary>
    internal class WrapUpManager : UccManagerAggregate, IWrapUpManager
    {
        /// <summary>
        /// Because fromSelectedOnly is true, an event from a contact centre that is not selected
        /// when it arrives is dropped, not kept for a later selection.
        /// </summary>
        public WrapUpManager(Core core) : base(core, fromSelectedOnly: true)
        {
        }

        public event EventHandler<DialogueConnectedEventArgs> DialogueConnected;

        public event EventHandler<DialogueDisconnectedEventArgs> DialogueDisconnected;

        public event EventHandler<AgentDischargeEventArgs> AgentDischargeStarted;

        public event EventHandler<AgentDischargeEventArgs> AgentDischargeExtendend;

        public event EventHandler<AgentDischargeEndedEventArgs> AgentDischargeEnded;

        public event EventHandler<WrapUpEventArgs> WrapUpReceived;

        public async Task GetWrapUpTimeAsync(string agentSipUri)
        {
            await Target.WrapUpManager.GetWrapUpTimeAsync(agentSipUri);
        }

        public async Task IncreaseWrapUpTimeAsync(string agentSipUri, int time)
        {
            await Target.WrapUpManager.IncreaseWrapUpTimeAsync(agentSipUri, time);
        }

        public async Task CancelWrapUpAsync(string agentSipUri)
        {
            await Target.WrapUpManager.CancelWrapUpAsync(agentSipUri);
        }

        protected override void Subscribe(IUccManager uccManager)
        {
            var wrapUpManager = uccManager.WrapUpManager;
            // Without a wrap-up manager the contact centre relays nothing, and Detach then finds
            // an empty list.
            if (wrapUpManager == null)
            {
                return;
            }

            // Each Relay reads the event through its raise delegate only when the event fires, so
            // listeners added after Attach still get it.
            Relay<DialogueConnectedEventArgs>(uccManager, h => wrapUpManager.DialogueConnected += h, h => wrapUpManager.DialogueConnected -= h, () => DialogueConnected);
            Relay<DialogueDisconnectedEventArgs>(uccManager, h => wrapUpManager.DialogueDisconnected += h, h => wrapUpManager.DialogueDisconnected -= h, () => DialogueDisconnected);
            Relay<AgentDischargeEventArgs>(uccManager, h => wrapUpManager.AgentDischargeStarted += h, h => wrapUpManager.AgentDischargeStarted -= h, () => AgentDischargeStarted);
            Relay<AgentDischargeEventArgs>(uccManager, h => wrapUpManager.AgentDischargeExtendend += h, h => wrapUpManager.AgentDischargeExtendend -= h, () => AgentDischargeExtendend);
            Relay<AgentDischargeEndedEventArgs>(uccManager, h => wrapUpManager.AgentDischargeEnded += h, h => wrapUpManager.AgentDischargeEnded -= h, () => AgentDischargeEnded);
            Relay<WrapUpEventArgs>(uccManager, h => wrapUpManager.WrapUpReceived += h, h => wrapUpManager.WrapUpReceived -= h, () => WrapUpReceived);
        }
    }
}
