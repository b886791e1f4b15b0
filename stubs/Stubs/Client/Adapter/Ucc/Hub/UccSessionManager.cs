// Stand-in for the session manager of one contact centre of the contact-centre (UCC) hub adapter: the call
// sessions a stand-in contact centre (ContactCentre) sent over the dashboard hub, and transfers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccSessionManager : ISessionManager
    {
        private readonly UccManager _owner;
        private readonly List<ISession> _sessions = new List<ISession>();

        internal UccSessionManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<SessionEventArgs> UccSessionAdded;

        public event EventHandler<SessionEventArgs> UccSessionRemoved;

        public IEnumerable<ISession> Sessions => Mirror.Copy(_sessions);

        /// <summary>
        /// The call is taken from its agent, if any, and offered to the target.
        /// </summary>
        public Task TransferSession(string callId, string targetUri)
        {
            return UccManager.Call(() => _owner.Attendant.Require().Transfer(callId, targetUri));
        }

        internal void Sync(IEnumerable<ISession> sessions)
        {
            Mirror.Sync(_sessions, sessions,
                added => UccSessionAdded?.Invoke(this, new SessionEventArgs(_owner.Name, added)),
                removed => UccSessionRemoved?.Invoke(this, new SessionEventArgs(_owner.Name, removed)));
        }
    }
}
