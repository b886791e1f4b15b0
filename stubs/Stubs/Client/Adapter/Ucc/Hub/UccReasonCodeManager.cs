// Stand-in for the reason-code manager of one contact centre of the contact-centre (UCC) hub adapter: the reason
// codes a stand-in contact centre (ContactCentre) sent over the attendant hub, and setting an agent's reason code.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccReasonCodeManager : IReasonCodeManager
    {
        private readonly UccManager _owner;
        private readonly List<IReasonCode> _reasonCodes = new List<IReasonCode>();

        internal UccReasonCodeManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<ReasonCodesEventArgs> UccReasonCodesAdded;

        public event EventHandler<ReasonCodesEventArgs> UccReasonCodesRemoved;

        public IEnumerable<IReasonCode> UCCReasonCodes => Mirror.Copy(_reasonCodes);

        public Task GetReasonCodesAsync()
        {
            return UccManager.CallLater(() => _owner.Attendant.Require().SendReasonCodes(_owner.Attendant));
        }

        /// <summary>
        /// reasonCode 0 takes the agent's reason code away.
        /// </summary>
        public Task SetAgentReasonCodeAsync(string agentUri, int reasonCode)
        {
            return UccManager.Call(() => _owner.Attendant.Require().SetReasonCode(agentUri, reasonCode));
        }

        internal void Sync(IEnumerable<IReasonCode> reasonCodes)
        {
            Mirror.Sync(_reasonCodes, reasonCodes,
                added => UccReasonCodesAdded?.Invoke(this, new ReasonCodesEventArgs(added)),
                removed => UccReasonCodesRemoved?.Invoke(this, new ReasonCodesEventArgs(removed)));
        }
    }
}
