namespace Solsaren.Jalvatra.Client.GUI.Models
{
    /// <summary>
    /// Base of the modality models; holds the client's modality, which the derived models cast to
    /// the modality they wrap.
    /// </summary>
    public class ModalityBase
    {
        public ModalityBase(Client.Interface.Conversation.IModality modality)
        {
            InnerObject = modality;
        }

        public object InnerObject { get; }
    }
}
