namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    /// <summary>
    /// The audio channel of an audio/video modality.
    /// </summary>
    public interface IAudioChannel
    {
    }
}
