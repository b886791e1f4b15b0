/*
 * Lists agents added to or removed from the named contact centre; IAgentManager.AgentAdded and
 * AgentRemoved send it.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class AgentEventArgs : EventArgs
    {
        /// <summary>
        /// One event can carry several agents at once.
        /// </summary>
        public AgentEventArgs(string uccName, IEnumerable<IAgent> agents)
        {
            UccName = uccName;
            Agents = agents;
        }

        public string UccName { get; }

        public IEnumerable<IAgent> Agents { get; }
    }
}
