using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The wrap-up time of an agent started or was extended; DurationMs is its length in
    /// milliseconds.
    /// </summary>
    public class AgentDischargeEventArgs : EventArgs
    {
        public AgentDischargeEventArgs(string agentSipUri, double durationMs)
        {
            AgentSipUri = agentSipUri;
            DurationMs = durationMs;
        }

        public string AgentSipUri { get; }

        public double DurationMs { get; }
    }
}
