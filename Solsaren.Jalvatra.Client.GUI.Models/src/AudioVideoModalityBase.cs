/*
 * Wraps a client-layer audio/video modality for the GUI layer. It builds audio and video channel
 * wrappers from the inner modality's channels, then subscribes to two inner events. Property
 * changes are re-raised with GUI-layer event args, and a change in contributing becomes an
 * "IsContributing" notification on both channels.
 */
using System;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.GUI.Models.Conversation;

namespace Solsaren.Jalvatra.Client.GUI.Models
{
    public class AudioVideoModalityBase : ModalityBase, IModalityAudioVideo
    {
        public AudioVideoModalityBase(Client.Interface.Conversation.IModalityAudioVideo modality) :
            base(modality)
        {
            // The channels are created before the handlers are attached, so the contributing
            // handler never sees them unset.
            AudioChannel = new AudioChannel(modality.AudioChannel);
            VideoChannel = new VideoChannel(modality.VideoChannel);

            ((Client.Interface.Conversation.IModalityAudioVideo)InnerObject).IsContributingChanged += OnIsContributingChanged;
            ((Client.Interface.Conversation.IModalityAudioVideo)InnerObject).AVModalityPropertyChanged += OnAvModalityPropertyChanged;
        }

        public event EventHandler<ModalityPropertyChangedEventArgs> AVModalityPropertyChanged;

        public IAudioChannel AudioChannel { get; }

        public IVideoChannel VideoChannel { get; }

        private void OnAvModalityPropertyChanged(object sender, Client.Interface.Conversation.ModalityPropertyChangedEventArgs e)
        {
            // The sender is replaced by this wrapper; with no subscribers nothing is raised.
            AVModalityPropertyChanged?.Invoke(this, new Interface.ModalityPropertyChangedEventArgs(e.Property, e.Value));
        }

        private void OnIsContributingChanged(object sender, Client.Interface.Conversation.IsContributingChangedEventArgs e)
        {
            // Notification goes through the Channel type, so a channel of another type is skipped.
            if (AudioChannel is Channel channel)
            {
                channel.NotifyPropertyChanged("IsContributing");
            }

            if (VideoChannel is Channel c)
            {
                c.NotifyPropertyChanged("IsContributing");
            }
        }
    }
}
