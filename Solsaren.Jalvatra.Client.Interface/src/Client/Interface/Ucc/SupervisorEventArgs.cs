/*
 * Event data for a supervisor command. It says which Ucc, which supervisor, which conversation and
 * which mode, plus a correlation id, and every value is set once in the constructor.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// A supervisor's command for a call reached the agent's contact centre.
    /// </summary>
    public class SupervisorEventArgs : EventArgs
    {
        /// <summary>
        /// No argument is checked, so null strings pass straight through to the properties.
        /// </summary>
        public SupervisorEventArgs(string uccName, string supervisorUri, string correlationId, string conversationId, SupervisorCommandState state)
        {
            UccName = uccName;
            SupervisorUri = supervisorUri;
            CorrelationId = correlationId;
            ConversationId = conversationId;
            State = state;
        }

        public string UccName { get; }

        public string SupervisorUri { get; }

        public string CorrelationId { get; }

        public string ConversationId { get; }

        public SupervisorCommandState State { get; }
    }
}
