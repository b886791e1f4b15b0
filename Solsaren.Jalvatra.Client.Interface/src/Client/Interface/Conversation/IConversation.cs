using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Core.Generic;
using Solsaren.Jalvatra.Client.Interface.Conversation.ContextChannel;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    /// <summary>
    /// A conversation of the client, with its modalities (voice, chat), its participants, its
    /// properties (the call identifier) and the context channel of the call.
    /// </summary>
    public interface IConversation
    {
        event EventHandler<ConversationStateChangedEventArgs> StateChanged;

        event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;

        event EventHandler<ConversationPropertyChangedEventArgs> PropertyChanged;

        IDictionary<ModalityTypes, IModality> Modalities { get; }

        IDictionary<ConversationProperty, object> Properties { get; }

        IContextChannel ContextChannel { get; }

        Task AddParticipantAsync(IContact contact);
    }
}
