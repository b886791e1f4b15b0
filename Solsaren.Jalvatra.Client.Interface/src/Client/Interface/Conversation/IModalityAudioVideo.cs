using System;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public interface IModalityAudioVideo : IModality
    {
        event EventHandler<IsContributingChangedEventArgs> IsContributingChanged;

        event EventHandler<ModalityPropertyChangedEventArgs> AVModalityPropertyChanged;

        IAudioChannel AudioChannel { get; }

        IVideoChannel VideoChannel { get; }
    }
}
