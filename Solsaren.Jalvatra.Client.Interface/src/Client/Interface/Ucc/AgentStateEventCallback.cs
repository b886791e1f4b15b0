using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The contact centre's answer to a logon or logoff: the agent's new state, the messages to
    /// show, and whether the contact centre asks for a confirmation.
    /// </summary>
    public class AgentStateEventCallback
    {
        public AgentStateEventCallback(bool isFormal, bool isStarted, IEnumerable<Message> messages, FeedbackType feedbackSettingUsed)
        {
            IsFormal = isFormal;
            IsStarted = isStarted;
            Messages = messages;
            FeedbackSettingUsed = feedbackSettingUsed;
        }

        public bool IsFormal { get; }

        public bool IsStarted { get; }

        public IEnumerable<Message> Messages { get; }

        public FeedbackType FeedbackSettingUsed { get; }
    }
}
