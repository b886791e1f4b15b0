using Solsaren.Jalvatra.Client.GUI.Interface;

namespace Solsaren.Jalvatra.Client.GUI.Models.Conversation
{
    /// <summary>
    /// The video channel of an audio/video modality as the views bind it.
    /// </summary>
    public class VideoChannel : Channel, IVideoChannel
    {
        private readonly Client.Interface.Conversation.IVideoChannel _adapterChannel;

        public VideoChannel(Client.Interface.Conversation.IVideoChannel channel)
        {
            _adapterChannel = channel;
        }
    }
}
