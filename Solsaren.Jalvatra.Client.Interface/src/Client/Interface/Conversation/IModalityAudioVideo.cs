using System;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public interface IModalityAudioVideo : IModality
    {
        event EventHandler<IsContributingChangedEventArgs> IsContributingChanged;

        event EventHandler<ModalityPropertyChangedEventArgs> AVModalityPropertyChanged;

        IAudioChannel AudioChannel { get; }

        IVideoChannel VideoChannel { get; }

        /// <summary>
        /// Answers the call that rings (Notified): it connects. The automatic answer calls it.
        /// </summary>
        Task AcceptAsync();
    }
}
