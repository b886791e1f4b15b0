/*
 * Holds a contact centre's call sessions and reports their additions and removals.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public interface ISessionManager
    {
        event EventHandler<SessionEventArgs> UccSessionAdded;

        event EventHandler<SessionEventArgs> UccSessionRemoved;

        IEnumerable<ISession> Sessions { get; }

        /// <summary>
        /// Sends the session with this CallId on to targetUri.
        /// </summary>
        Task TransferSession(string callId, string targetUri);
    }
}
