/*
 * Reports that an agent's wrap-up time ended, naming the agent by SIP address and the time;
 * IWrapUpManager.AgentDischargeEnded sends it.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class AgentDischargeEndedEventArgs : EventArgs
    {
        public AgentDischargeEndedEventArgs(string agentSipUri, DateTime endedAt)
        {
            AgentSipUri = agentSipUri;
            EndedAt = endedAt;
        }

        public string AgentSipUri { get; }

        public DateTime EndedAt { get; }
    }
}
