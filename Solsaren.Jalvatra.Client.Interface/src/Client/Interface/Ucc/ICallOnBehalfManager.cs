using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The lines (endpoints) an agent may call on behalf of, and the one that is active.
    /// </summary>
    public interface ICallOnBehalfManager
    {
        event EventHandler<UccEndpointsEventArgs> UccEndpointsAdded;

        event EventHandler<UccEndpointsEventArgs> UccEndpointsRemoved;

        event EventHandler<ActiveUccEndpointEventArgs> ActiveUccEndpointChanged;

        IEnumerable<IUccEndpoint> Endpoints { get; }

        /// <summary>
        /// Asks the contact centre for the agent's endpoints; they come as UccEndpointsAdded.
        /// </summary>
        Task GetEndpointsAsync(IUccManager uccManager, string agentSipUri);

        Task SetActiveEndpointAsync(string loginUri, IUccEndpoint endpoint);
    }
}
