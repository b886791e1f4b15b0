using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// An agent's call was connected; DefaultDischargeTime is the wrap-up time in seconds that
    /// follows it.
    /// </summary>
    public class DialogueConnectedEventArgs : EventArgs
    {
        public DialogueConnectedEventArgs(string uccName, string agentSipUri, DateTime since, double defaultDischargeTime)
        {
            UccName = uccName;
            AgentSipUri = agentSipUri;
            Since = since;
            DefaultDischargeTime = defaultDischargeTime;
        }

        public string UccName { get; }

        public string AgentSipUri { get; }

        public DateTime Since { get; }

        public double DefaultDischargeTime { get; }
    }
}
