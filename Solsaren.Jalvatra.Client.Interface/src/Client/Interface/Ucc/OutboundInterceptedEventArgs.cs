/*
 * Sent with IUccManager.OutboundInterceptedEvent; it carries the same three values as
 * CurrentlyHuntingEventArgs: conversation id, audio session correlation id and agent address.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class OutboundInterceptedEventArgs : EventArgs
    {
        public OutboundInterceptedEventArgs(string conversationId, string audioSessionCorrelationId, string agentUri)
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
