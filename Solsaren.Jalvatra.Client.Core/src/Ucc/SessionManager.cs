/*
 * Lists the calls of the selected contact centre, relays each contact centre's call added and
 * removed events through the base class, and sends transfers to Target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// The calls of the selected contact centre, and their changes.
    /// </summary>
    internal class SessionManager : UccManagerAggregate, ISessionManager
    {
        public SessionManager(Core core) : base(core, fromSelectedOnly: true)
        {
        }

        public event EventHandler<SessionEventArgs> UccSessionAdded;

        public event EventHandler<SessionEventArgs> UccSessionRemoved;

        /// <summary>
        /// Empty, not null, with no selection or no session manager or sessions on the selected
        /// contact centre.
        /// </summary>
        public IEnumerable<ISession> Sessions => Selected?.SessionManager?.Sessions ?? Enumerable.Empty<ISession>();

        public async Task TransferSession(string callId, string targetUri)
        {
            // The transfer goes to Target, which need not be the contact centre the call came
            // from; callId and targetUri are passed on unchanged.
            await Target.SessionManager.TransferSession(callId, targetUri);
        }

        protected override void Subscribe(IUccManager uccManager)
        {
            var sessionManager = uccManager.SessionManager;
            // Such a contact centre relays no call events.
            if (sessionManager == null)
            {
                return;
            }

            Relay<SessionEventArgs>(uccManager, h => sessionManager.UccSessionAdded += h, h => sessionManager.UccSessionAdded -= h, () => UccSessionAdded);
            Relay<SessionEventArgs>(uccManager, h => sessionManager.UccSessionRemoved += h, h => sessionManager.UccSessionRemoved -= h, () => UccSessionRemoved);
        }
    }
}
