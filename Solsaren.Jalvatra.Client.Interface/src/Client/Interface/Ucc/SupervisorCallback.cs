using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The contact centre's answer to a supervisor command: the conversation the supervisor joins.
    /// </summary>
    public class SupervisorCallback
    {
        public SupervisorCallback(string conversationId)
        {
            ConversationId = conversationId;
        }

        public string ConversationId { get; }
    }
}
