/*
 * Lists queues added to or removed from the named contact centre; IQueueManager.UccQueueAdded and
 * UccQueueRemoved send it.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class QueueEventArgs : EventArgs
    {
        public QueueEventArgs(string uccName, IEnumerable<IQueue> queues)
        {
            UccName = uccName;
            Queues = queues;
        }

        public string UccName { get; }

        public IEnumerable<IQueue> Queues { get; }
    }
}
