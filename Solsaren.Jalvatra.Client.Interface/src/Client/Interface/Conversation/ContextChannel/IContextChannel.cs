using System;

namespace Solsaren.Jalvatra.Client.Interface.Conversation.ContextChannel
{
    /// <summary>
    /// The data channel that travels with a call: data is submitted to it, and observers are
    /// called with the data of the content type they watch.
    /// </summary>
    public interface IContextChannel
    {
        event EventHandler<ContextEventArgs> ContextChannelDataReceived;

        void AddDataObserver(string contentType, Action<ContextChannelData> observer);

        void RemoveContextDataTypeForObserver(string contentType, Action<ContextChannelData> observer);

        void Submit(ContextChannelData contextChannelData);
    }
}
