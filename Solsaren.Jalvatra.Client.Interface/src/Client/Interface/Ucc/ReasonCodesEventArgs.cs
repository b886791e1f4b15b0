/*
 * Carries reason codes added or removed, sent with UccReasonCodesAdded and UccReasonCodesRemoved,
 * without a contact centre name.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class ReasonCodesEventArgs : EventArgs
    {
        public ReasonCodesEventArgs(IEnumerable<IReasonCode> reasonCodes)
        {
            ReasonCodes = reasonCodes;
        }

        public IEnumerable<IReasonCode> ReasonCodes { get; }
    }
}
