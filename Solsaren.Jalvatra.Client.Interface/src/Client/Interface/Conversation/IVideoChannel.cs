namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    /// <summary>
    /// The video channel of an audio/video modality.
    /// </summary>
    public interface IVideoChannel
    {
    }
}
