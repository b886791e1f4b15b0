using System;

namespace Solsaren.Jalvatra.Client.Interface.Conversation.ContextChannel
{
    /// <summary>
    /// Raised when data arrives on a context channel.
    /// </summary>
    public class ContextEventArgs : EventArgs
    {
    }
}
