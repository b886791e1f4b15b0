using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The remaining wrap-up time of an agent, in seconds.
    /// </summary>
    public class WrapUpEventArgs : EventArgs
    {
        public WrapUpEventArgs(string uccName, string agentUri, double time)
        {
            UccName = uccName;
            AgentUri = agentUri;
            Time = time;
        }

        public string UccName { get; }

        public string AgentUri { get; }

        public double Time { get; }
    }
}
