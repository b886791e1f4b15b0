/*
 * Agent events from every added contact centre reach this manager's listeners, while the agent
 * list and the calls use only the selected contact centre. Relay subscribes handlers to each
 * centre's own AgentAdded and AgentRemoved, and Detach takes them off again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// The agents of the selected contact centre. Agents added and removed are raised from every
    /// contact centre: the event names its contact centre, and the readers keep to theirs.
    /// </summary>
    internal class AgentManager : UccManagerAggregate, IAgentManager
    {
        public AgentManager(Core core) : base(core, fromSelectedOnly: false)
        {
        }

        public event EventHandler<AgentEventArgs> AgentAdded;

        public event EventHandler<AgentEventArgs> AgentRemoved;

        /// <summary>
        /// Empty while no contact centre is selected or the selected one has no agent manager.
        /// </summary>
        public IEnumerable<IAgent> Agents => Selected?.AgentManager?.Agents ?? Enumerable.Empty<IAgent>();

        public async Task<IEnumerable<IAgent>> GetAgentsAsync(string sipUri, bool fromServer)
        {
            // Target throws InvalidOperationException while no contact centre is selected.
            return await Target.AgentManager.GetAgentsAsync(sipUri, fromServer);
        }

        public async Task SetRemotePresenceAsync(string agentUri, int presenceState)
        {
            await Target.AgentManager.SetRemotePresenceAsync(agentUri, presenceState);
        }

        protected override void Subscribe(IUccManager uccManager)
        {
            var agentManager = uccManager.AgentManager;
            // A contact centre without an agent manager gets no relays, so Detach has nothing to
            // undo for it.
            if (agentManager == null)
            {
                return;
            }

            // The raise delegate is read when each event fires, so listeners added after Attach
            // still receive it.
            Relay<AgentEventArgs>(uccManager, h => agentManager.AgentAdded += h, h => agentManager.AgentAdded -= h, () => AgentAdded);
            Relay<AgentEventArgs>(uccManager, h => agentManager.AgentRemoved += h, h => agentManager.AgentRemoved -= h, () => AgentRemoved);
        }
    }
}
