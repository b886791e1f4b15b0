using System;
using Solsaren.Jalvatra.Client.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    /// <summary>
    /// One modality of a conversation (voice, chat) and its state.
    /// </summary>
    public interface IModality
    {
        event EventHandler<ModalityStateChangedEventArgs> StateChanged;

        ModalityState State { get; }
    }
}
