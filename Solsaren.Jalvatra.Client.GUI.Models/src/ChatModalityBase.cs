/*
 * Wraps a client-layer chat modality for the GUI layer, passing it straight to ModalityBase.
 */
using Solsaren.Jalvatra.Client.GUI.Interface;

namespace Solsaren.Jalvatra.Client.GUI.Models
{
    public class ChatModalityBase : ModalityBase, IModalityChat
    {
        public ChatModalityBase(Client.Interface.Conversation.IModalityChat modality) :
            base(modality)
        {
        }
    }
}
