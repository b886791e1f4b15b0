using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// Raised when a property of a queue changed; the listeners read the queue again.
    /// </summary>
    public class QueuePropertyEventArgs : EventArgs
    {
    }
}
