/*
 * Carries the name of a Ucc and the sessions reported for it to event subscribers. Both values are
 * stored as passed and read back through get-only properties.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class SessionEventArgs : EventArgs
    {
        public SessionEventArgs(string uccName, IEnumerable<ISession> sessions)
        {
            UccName = uccName;
            Sessions = sessions;
        }

        public string UccName { get; }

        public IEnumerable<ISession> Sessions { get; }
    }
}
