// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): its conversations, those the
// user starts (AddConversationAsync) and the calls that ring in (Ring, the far end's part for a test or an example).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public sealed class SfbConversationManager : IConversationManager
    {
        private readonly SfbContactManager _contactManager;
        private readonly List<SfbConversation> _conversations = new();

        internal SfbConversationManager(SfbContactManager contactManager)
        {
            _contactManager = contactManager;
        }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        public IEnumerable<IConversation> Conversations
        {
            get
            {
                lock (_conversations)
                {
                    return _conversations.ToList();
                }
            }
        }

        /// <summary>
        /// The signed-in user, a participant of every conversation; null until signed in.
        /// </summary>
        internal IContact Me { get; set; }

        /// <summary>
        /// A new conversation with only the user in it, and no call identifier.
        /// </summary>
        public Task<IConversation> AddConversationAsync()
        {
            return Task.FromResult<IConversation>(Add(null));
        }

        /// <summary>
        /// A call from <paramref name="callerSipAddress"/> rings in: a conversation with the caller,
        /// its call identifier and its voice ringing. For a test or an example.
        /// </summary>
        public async Task<SfbConversation> RingAsync(string callerSipAddress, string callIdentifier)
        {
            var caller = await _contactManager.GetContactBySipUriAsync(new SipUri(callerSipAddress));
            var conversation = Add(callIdentifier);
            await conversation.AddParticipantAsync(caller);
            conversation.Voice.ChangeState(ModalityState.Notified);
            return conversation;
        }

        internal void Remove(SfbConversation conversation)
        {
            lock (_conversations)
            {
                if (!_conversations.Remove(conversation))
                {
                    return;
                }
            }

            ConversationRemoved?.Invoke(this, new ConversationManagerEventArgs(conversation));
        }

        private SfbConversation Add(string callIdentifier)
        {
            var me = Me ?? throw new InvalidOperationException("The client is not signed in.");
            var conversation = new SfbConversation(this, me, callIdentifier);
            lock (_conversations)
            {
                _conversations.Add(conversation);
            }

            ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(conversation));
            return conversation;
        }
    }
}
