/*
 * Reports a call being offered to an agent through IUccManager.HuntEvent: the conversation, the
 * correlation id of its audio session, and the agent's address.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class CurrentlyHuntingEventArgs : EventArgs
    {
        public CurrentlyHuntingEventArgs(string conversationId, string audioSessionCorrelationId, string agentUri)
        {
            ConversationId = conversationId;
            AudioSessionCorrelationId = audioSessionCorrelationId;
            AgentUri = agentUri;
        }

        public string ConversationId { get; }

        public string AudioSessionCorrelationId { get; }

        public string AgentUri { get; }
    }
}
