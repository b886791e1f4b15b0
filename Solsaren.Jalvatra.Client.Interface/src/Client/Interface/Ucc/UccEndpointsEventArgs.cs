/*
 * Event data carrying a sequence of IUccEndpoint objects, stored as passed and exposed through a
 * get-only property.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class UccEndpointsEventArgs : EventArgs
    {
        public UccEndpointsEventArgs(IEnumerable<IUccEndpoint> uccEndpoints)
        {
            UccEndpoints = uccEndpoints;
        }

        public IEnumerable<IUccEndpoint> UccEndpoints { get; }
    }
}
