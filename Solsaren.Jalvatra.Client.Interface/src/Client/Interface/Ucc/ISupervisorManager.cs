using System;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// A supervisor joining an agent's call: listen, whisper, speak or take over.
    /// </summary>
    public interface ISupervisorManager
    {
        event EventHandler<SupervisorEventArgs> UccSupervisorReceived;

        event EventHandler<DialogueSupervisorEndedEventArgs> UccDialogueSupervisorEnded;

        Task<SupervisorCallback> SupervisorInitAsync(string supervisorUri, string callId, SupervisorClientType clientType);

        Task<SupervisorCallback> SupervisorStateAsync(string correlationId, string conversationId, SupervisorCommandState state, string newConversationId);
    }
}
