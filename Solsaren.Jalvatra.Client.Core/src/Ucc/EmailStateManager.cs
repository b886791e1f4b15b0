/*
 * Shows only the selected contact centre's e-mails: EmailStates reads through Selected, and the
 * base class relays the added and removed events hooked here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// The e-mails of the selected contact centre, and their changes.
    /// </summary>
    internal class EmailStateManager : UccManagerAggregate, IEmailStateManager
    {
        public EmailStateManager(Core core) : base(core, fromSelectedOnly: true)
        {
        }

        public event EventHandler<EmailStateEventArgs> UccEmailStateAdded;

        public event EventHandler<EmailStateEventArgs> UccEmailStateRemoved;

        /// <summary>
        /// With nothing selected, or a selected contact centre lacking an e-mail manager or
        /// e-mails, this is empty rather than null.
        /// </summary>
        public IEnumerable<IEmailState> EmailStates => Selected?.EmailStateManager?.EmailStates ?? Enumerable.Empty<IEmailState>();

        protected override void Subscribe(IUccManager uccManager)
        {
            var emailStateManager = uccManager.EmailStateManager;
            // Such a contact centre is attached with no events relayed.
            if (emailStateManager == null)
            {
                return;
            }

            // Each getter lambda reads the event's current handlers when called.
            Relay<EmailStateEventArgs>(uccManager, h => emailStateManager.UccEmailStateAdded += h, h => emailStateManager.UccEmailStateAdded -= h, () => UccEmailStateAdded);
            Relay<EmailStateEventArgs>(uccManager, h => emailStateManager.UccEmailStateRemoved += h, h => emailStateManager.UccEmailStateRemoved -= h, () => UccEmailStateRemoved);
        }
    }
}
