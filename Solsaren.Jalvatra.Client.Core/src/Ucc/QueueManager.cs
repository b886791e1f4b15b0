/*
 * Reads queues from the selected contact centre through Selected, and hooks the queue events of a
 * contact centre, through the base class's Relay, when Subscribe is called for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// The queues of the selected contact centre, and their changes.
    /// </summary>
    internal class QueueManager : UccManagerAggregate, IQueueManager
    {
        public QueueManager(Core core) : base(core, fromSelectedOnly: true)
        {
        }

        public event EventHandler<QueueEventArgs> UccQueueAdded;

        public event EventHandler<QueueEventArgs> UccQueueRemoved;

        /// <summary>
        /// Empty, not null, when nothing is selected or the selected contact centre has no queue
        /// manager or queues.
        /// </summary>
        public IEnumerable<IQueue> Queues => Selected?.QueueManager?.Queues ?? Enumerable.Empty<IQueue>();

        protected override void Subscribe(IUccManager uccManager)
        {
            var queueManager = uccManager.QueueManager;
            // Without a queue manager nothing is relayed for that contact centre.
            if (queueManager == null)
            {
                return;
            }

            Relay<QueueEventArgs>(uccManager, h => queueManager.UccQueueAdded += h, h => queueManager.UccQueueAdded -= h, () => UccQueueAdded);
            Relay<QueueEventArgs>(uccManager, h => queueManager.UccQueueRemoved += h, h => queueManager.UccQueueRemoved -= h, () => UccQueueRemoved);
        }
    }
}
