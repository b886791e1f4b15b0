// Stand-in for the queue manager of one contact centre of the contact-centre (UCC) hub adapter: the queues a
// stand-in contact centre (ContactCentre) sent over the dashboard hub.
using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccQueueManager : IQueueManager
    {
        private readonly UccManager _owner;
        private readonly List<IQueue> _queues = new List<IQueue>();

        internal UccQueueManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<QueueEventArgs> UccQueueAdded;

        public event EventHandler<QueueEventArgs> UccQueueRemoved;

        public IEnumerable<IQueue> Queues => Mirror.Copy(_queues);

        internal void Sync(IEnumerable<IQueue> queues)
        {
            Mirror.Sync(_queues, queues,
                added => UccQueueAdded?.Invoke(this, new QueueEventArgs(_owner.Name, added)),
                removed => UccQueueRemoved?.Invoke(this, new QueueEventArgs(_owner.Name, removed)));
        }
    }
}
