using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The agents of the contact centres.
    /// </summary>
    public interface IAgentManager
    {
        event EventHandler<AgentEventArgs> AgentAdded;

        event EventHandler<AgentEventArgs> AgentRemoved;

        IEnumerable<IAgent> Agents { get; }

        /// <summary>
        /// Asks the contact centre for the agents with this address, whether or not they are
        /// among Agents.
        /// </summary>
        Task<IEnumerable<IAgent>> GetAgentsAsync(string sipUri, bool fromServer);

        /// <summary>
        /// Sets another agent's presence (a supervisor's remote presence).
        /// </summary>
        Task SetRemotePresenceAsync(string agentUri, int presenceState);
    }
}
