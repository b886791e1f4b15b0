/*
 * Raised through IConversation.PropertyChanged: which property changed and its value as an object,
 * e.g. a string for CallIdentifier.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public class ConversationPropertyChangedEventArgs : EventArgs
    {
        public ConversationPropertyChangedEventArgs(ConversationProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public ConversationProperty Property { get; }

        public object Value { get; }
    }
}
