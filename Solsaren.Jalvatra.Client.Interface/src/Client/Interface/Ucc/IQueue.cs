/*
 * A queue; its changes fire QueuePropertyChanged with no data attached.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public interface IQueue
    {
        event EventHandler<QueuePropertyEventArgs> QueuePropertyChanged;

        string Name { get; }
    }
}
