using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public interface IConversationManager
    {
        event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        IEnumerable<IConversation> Conversations { get; }

        /// <summary>
        /// Starts a new, empty conversation; it is also raised as ConversationAdded.
        /// </summary>
        Task<IConversation> AddConversationAsync();
    }
}
