namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// The audio channel of an audio/video modality as the views bind it.
    /// </summary>
    public interface IAudioChannel
    {
    }
}
