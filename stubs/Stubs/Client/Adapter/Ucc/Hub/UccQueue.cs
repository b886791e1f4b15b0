// Stand-in for a queue of the contact-centre (UCC) hub adapter: the queue of one skill of a stand-in contact
// centre (ContactCentre).
using System;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccQueue : IQueue
    {
        internal UccQueue(string name)
        {
            Name = name;
        }

        public event EventHandler<QueuePropertyEventArgs> QueuePropertyChanged;

        public string Name { get; }
    }
}
