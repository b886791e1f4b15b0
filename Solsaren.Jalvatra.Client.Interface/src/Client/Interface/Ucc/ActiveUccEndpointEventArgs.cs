/*
 * Carries the endpoint that became active, sent with
 * ICallOnBehalfManager.ActiveUccEndpointChanged.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class ActiveUccEndpointEventArgs : EventArgs
    {
        public ActiveUccEndpointEventArgs(IUccEndpoint uccEndpoint)
        {
            UccEndpoint = uccEndpoint;
        }

        public IUccEndpoint UccEndpoint { get; }
    }
}
