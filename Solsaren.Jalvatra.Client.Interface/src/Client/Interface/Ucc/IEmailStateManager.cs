/*
 * Holds a contact centre's e-mails and reports additions and removals as batches named by contact
 * centre.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public interface IEmailStateManager
    {
        event EventHandler<EmailStateEventArgs> UccEmailStateAdded;

        event EventHandler<EmailStateEventArgs> UccEmailStateRemoved;

        IEnumerable<IEmailState> EmailStates { get; }
    }
}
