// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): one conversation, with its voice
// and chat modalities, its participants, its call identifier and the context channel of the call. What the far end
// does (the identifier arrives, the call ends) a test or an example plays through the public methods below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Core.Generic;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Interface.Conversation.ContextChannel;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public sealed class SfbConversation : IConversation
    {
        private readonly SfbConversationManager _manager;
        private readonly List<SfbParticipant> _participants = new();
        private readonly IContact _me;
        private ConversationState _state = ConversationState.Empty;

        internal SfbConversation(SfbConversationManager manager, IContact me, string callIdentifier)
        {
            _manager = manager;
            _me = me;
            _participants.Add(new SfbParticipant(me));

            Voice = new SfbAudioVideoModality();
            Chat = new SfbChatModality(this);
            Modalities = new Dictionary<ModalityTypes, IModality>
            {
                [ModalityTypes.Voice] = Voice,
                [ModalityTypes.Chat] = Chat
            };
            Properties = new Dictionary<ConversationProperty, object>
            {
                [ConversationProperty.CallIdentifier] = callIdentifier
            };
            ContextChannel = new SfbContextChannel();
        }

        public event EventHandler<ConversationStateChangedEventArgs> StateChanged;

        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;

        public event EventHandler<ConversationPropertyChangedEventArgs> PropertyChanged;

        public IDictionary<ModalityTypes, IModality> Modalities { get; }

        public IDictionary<ConversationProperty, object> Properties { get; }

        public IContextChannel ContextChannel { get; }

        public SfbAudioVideoModality Voice { get; }

        public SfbChatModality Chat { get; }

        /// <summary>
        /// True once the conversation has ended.
        /// </summary>
        public bool IsClosed => _state == ConversationState.Closed;

        /// <summary>
        /// Someone besides the user takes part.
        /// </summary>
        internal bool HasOthers
        {
            get
            {
                lock (_participants)
                {
                    return _participants.Any(p => p.Contact != _me);
                }
            }
        }

        /// <summary>
        /// Adds <paramref name="contact"/>; a contact already taking part is not added twice.
        /// </summary>
        public Task AddParticipantAsync(IContact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException(nameof(contact));
            }

            if (IsClosed)
            {
                throw new InvalidOperationException("The conversation has ended.");
            }

            SfbParticipant participant;
            lock (_participants)
            {
                if (_participants.Any(p => p.Contact == contact))
                {
                    return Task.CompletedTask;
                }

                participant = new SfbParticipant(contact);
                _participants.Add(participant);
            }

            ParticipantAdded?.Invoke(this, new ParticipantCollectionChangedEventArgs(participant));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The call is given its identifier after the conversation began. For a test or an example.
        /// </summary>
        public void AssignCallIdentifier(string callIdentifier)
        {
            Properties[ConversationProperty.CallIdentifier] = callIdentifier;
            PropertyChanged?.Invoke(this, new ConversationPropertyChangedEventArgs(ConversationProperty.CallIdentifier, callIdentifier));
        }

        /// <summary>
        /// The conversation ends: its modalities go idle, it closes and leaves the client. For a test
        /// or an example.
        /// </summary>
        public void End()
        {
            if (IsClosed)
            {
                return;
            }

            Voice.ChangeState(ModalityState.Idle);
            Chat.ChangeState(ModalityState.Idle);
            _state = ConversationState.Closed;
            StateChanged?.Invoke(this, new ConversationStateChangedEventArgs(ConversationState.Closed));
            _manager.Remove(this);
        }
    }
}
