/*
 * Reads reason codes from the selected contact centre and sends both requests to Target, the
 * contact centre the base class picks; the added and removed events are hooked per contact centre
 * through Relay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// The reason codes of the selected contact centre.
    /// </summary>
    internal class ReasonCodeManager : UccManagerAggregate, IReasonCodeManager
    {
        public ReasonCodeManager(Core core) : base(core, fromSelectedOnly: true)
        {
        }

        public event EventHandler<ReasonCodesEventArgs> UccReasonCodesAdded;

        public event EventHandler<ReasonCodesEventArgs> UccReasonCodesRemoved;

        /// <summary>
        /// Empty rather than null when nothing is selected or the selected contact centre has no
        /// reason-code manager or codes.
        /// </summary>
        public IEnumerable<IReasonCode> UCCReasonCodes => Selected?.ReasonCodeManager?.UCCReasonCodes ?? Enumerable.Empty<IReasonCode>();

        public async Task GetReasonCodesAsync()
        {
            await Target.ReasonCodeManager.GetReasonCodesAsync();
        }

        public async Task SetAgentReasonCodeAsync(string agentUri, int reasonCode)
        {
            // agentUri and reasonCode are passed on unchanged; the code is an int, not an
            // IReasonCode from the list.
            await Target.ReasonCodeManager.SetAgentReasonCodeAsync(agentUri, reasonCode);
        }

        protected override void Subscribe(IUccManager uccManager)
        {
            var reasonCodeManager = uccManager.ReasonCodeManager;
            // Without one, this contact centre's reason-code events are not relayed.
            if (reasonCodeManager == null)
            {
                return;
            }

            Relay<ReasonCodesEventArgs>(uccManager, h => reasonCodeManager.UccReasonCodesAdded += h, h => reasonCodeManager.UccReasonCodesAdded -= h, () => UccReasonCodesAdded);
            Relay<ReasonCodesEventArgs>(uccManager, h => reasonCodeManager.UccReasonCodesRemoved += h, h => reasonCodeManager.UccReasonCodesRemoved -= h, () => UccReasonCodesRemoved);
        }
    }
}
