namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// The chat modality of a conversation as the views bind it.
    /// </summary>
    public interface IModalityChat
    {
    }
}
