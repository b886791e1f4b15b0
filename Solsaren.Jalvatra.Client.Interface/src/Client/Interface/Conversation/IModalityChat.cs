/*
 * Chat modality of a conversation, connected by ConnectAsync; its state comes from IModality.
 */
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public interface IModalityChat : IModality
    {
        Task ConnectAsync();
    }
}
