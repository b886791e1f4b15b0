/*
 * Carries only the state a conversation entered, for IConversation.StateChanged; unlike the
 * modality event, it has no old state.
 */
using System;
using Solsaren.Jalvatra.Client.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public class ConversationStateChangedEventArgs : EventArgs
    {
        public ConversationStateChangedEventArgs(ConversationState newState)
        {
            NewState = newState;
        }

        public ConversationState NewState { get; }
    }
}
