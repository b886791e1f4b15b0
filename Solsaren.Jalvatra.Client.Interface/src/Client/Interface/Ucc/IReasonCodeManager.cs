using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public interface IReasonCodeManager
    {
        event EventHandler<ReasonCodesEventArgs> UccReasonCodesAdded;

        event EventHandler<ReasonCodesEventArgs> UccReasonCodesRemoved;

        IEnumerable<IReasonCode> UCCReasonCodes { get; }

        /// <summary>
        /// Asks the contact centres for their reason codes; they come as UccReasonCodesAdded.
        /// </summary>
        Task GetReasonCodesAsync();

        Task SetAgentReasonCodeAsync(string agentUri, int reasonCode);
    }
}
