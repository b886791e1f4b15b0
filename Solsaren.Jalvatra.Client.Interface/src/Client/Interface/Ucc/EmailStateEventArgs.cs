/*
 * Lists e-mails added to or removed from the named contact centre;
 * IEmailStateManager.UccEmailStateAdded and UccEmailStateRemoved send it.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class EmailStateEventArgs : EventArgs
    {
        public EmailStateEventArgs(string uccName, IEnumerable<IEmailState> emailStates)
        {
            UccName = uccName;
            EmailStates = emailStates;
        }

        public string UccName { get; }

        public IEnumerable<IEmailState> EmailStates { get; }
    }
}
