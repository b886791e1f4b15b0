namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// The audio/video modality of a conversation as the views bind it.
    /// </summary>
    public interface IModalityAudioVideo
    {
    }
}
