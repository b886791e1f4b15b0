using Solsaren.Jalvatra.Client.GUI.Interface;

namespace Solsaren.Jalvatra.Client.GUI.Models.Conversation
{
    /// <summary>
    /// The audio channel of an audio/video modality as the views bind it.
    /// </summary>
    public class AudioChannel : Channel, IAudioChannel
    {
        private readonly Client.Interface.Conversation.IAudioChannel _adapterChannel;

        public AudioChannel(Client.Interface.Conversation.IAudioChannel channel)
        {
            _adapterChannel = channel;
        }
    }
}
