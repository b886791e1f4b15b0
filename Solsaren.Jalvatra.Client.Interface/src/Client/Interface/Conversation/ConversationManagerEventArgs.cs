/*
 * Carries the conversation that ConversationAdded or ConversationRemoved concerns, including one
 * started by AddConversationAsync.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public class ConversationManagerEventArgs : EventArgs
    {
        public ConversationManagerEventArgs(IConversation conversation)
        {
            Conversation = conversation;
        }

        public IConversation Conversation { get; }
    }
}
