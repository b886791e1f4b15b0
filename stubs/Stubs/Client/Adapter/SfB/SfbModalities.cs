// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): the voice (audio/video) and chat
// modalities of a conversation, whose state changes raise StateChanged. The voice call's state is changed by the far
// end and by the user in the client's own window, which a test or an example plays with ChangeState.
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Conversation;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public sealed class SfbAudioVideoModality : IModalityAudioVideo
    {
        private ModalityState _state = ModalityState.Idle;

        internal SfbAudioVideoModality()
        {
        }

        public event EventHandler<ModalityStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Raised when the audio starts or stops flowing, as the call connects or leaves connected.
        /// </summary>
        public event EventHandler<IsContributingChangedEventArgs> IsContributingChanged;

        /// <summary>
        /// The stand-in's calls have no audio/video properties that change, so this is never raised.
        /// </summary>
        public event EventHandler<ModalityPropertyChangedEventArgs> AVModalityPropertyChanged
        {
            add { }
            remove { }
        }

        public ModalityState State => _state;

        public IAudioChannel AudioChannel { get; } = new SfbAudioChannel();

        public IVideoChannel VideoChannel { get; } = new SfbVideoChannel();

        /// <summary>
        /// The user's client answers the ringing call, which connects; a call that does not ring
        /// cannot be answered.
        /// </summary>
        public Task AcceptAsync()
        {
            if (_state != ModalityState.Notified)
            {
                return Task.FromException(new InvalidOperationException($"No call rings: the call is {_state}."));
            }

            ChangeState(ModalityState.Connected);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The call rings, connects, is answered or hangs up. For a test or an example.
        /// </summary>
        public void ChangeState(ModalityState newState)
        {
            var oldState = _state;
            if (oldState == newState)
            {
                return;
            }

            _state = newState;
            StateChanged?.Invoke(this, new ModalityStateChangedEventArgs(oldState, newState));

            if ((oldState == ModalityState.Connected) != (newState == ModalityState.Connected))
            {
                IsContributingChanged?.Invoke(this, new IsContributingChangedEventArgs());
            }
        }

        private sealed class SfbAudioChannel : IAudioChannel
        {
        }

        private sealed class SfbVideoChannel : IVideoChannel
        {
        }
    }

    public sealed class SfbChatModality : IModalityChat
    {
        private readonly SfbConversation _conversation;
        private ModalityState _state = ModalityState.Idle;

        internal SfbChatModality(SfbConversation conversation)
        {
            _conversation = conversation;
        }

        public event EventHandler<ModalityStateChangedEventArgs> StateChanged;

        public ModalityState State => _state;

        /// <summary>
        /// Opens the chat with the other participants: connecting, then connected. A conversation
        /// that has ended or has nobody else in it cannot chat.
        /// </summary>
        public Task ConnectAsync()
        {
            if (_conversation.IsClosed)
            {
                throw new InvalidOperationException("The conversation has ended.");
            }

            if (!_conversation.HasOthers)
            {
                throw new InvalidOperationException("Nobody to chat with: the conversation has no other participant.");
            }

            if (_state != ModalityState.Connected)
            {
                ChangeState(ModalityState.Connecting);
                ChangeState(ModalityState.Connected);
            }

            return Task.CompletedTask;
        }

        internal void ChangeState(ModalityState newState)
        {
            var oldState = _state;
            if (oldState == newState)
            {
                return;
            }

            _state = newState;
            StateChanged?.Invoke(this, new ModalityStateChangedEventArgs(oldState, newState));
        }
    }
}
