using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// Names the properties of an agent that changed.
    /// </summary>
    public class AgentPropertyEventArgs : EventArgs
    {
        public AgentPropertyEventArgs(IEnumerable<AgentProperty> agentProperties)
        {
            AgentProperties = agentProperties;
        }

        public IEnumerable<AgentProperty> AgentProperties { get; }
    }
}
