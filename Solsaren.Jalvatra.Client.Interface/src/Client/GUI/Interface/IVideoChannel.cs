namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// The video channel of an audio/video modality as the views bind it.
    /// </summary>
    public interface IVideoChannel
    {
    }
}
