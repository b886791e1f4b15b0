/*
 * Holds a contact centre's queues and reports additions and removals as named batches.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public interface IQueueManager
    {
        event EventHandler<QueueEventArgs> UccQueueAdded;

        event EventHandler<QueueEventArgs> UccQueueRemoved;

        IEnumerable<IQueue> Queues { get; }
    }
}
