// Stand-in for the agent manager of one contact centre of the contact-centre (UCC) hub adapter: the agents a
// stand-in contact centre (ContactCentre) sent over the attendant hub, and remote presence for other agents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccAgentManager : IAgentManager
    {
        private readonly UccManager _owner;
        private readonly List<IAgent> _agents = new List<IAgent>();

        internal UccAgentManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<AgentEventArgs> AgentAdded;

        public event EventHandler<AgentEventArgs> AgentRemoved;

        public IEnumerable<IAgent> Agents => Mirror.Copy(_agents);

        public Task<IEnumerable<IAgent>> GetAgentsAsync(string sipUri, bool fromServer)
        {
            return UccManager.Call<IEnumerable<IAgent>>(() => fromServer
                ? _owner.Attendant.Require().AgentsWith(sipUri)
                : Agents.Where(a => a.SipAddress.Equals(sipUri, StringComparison.OrdinalIgnoreCase)).ToList());
        }

        /// <summary>
        /// presenceState: 0 available, 1 away, 2 busy.
        /// </summary>
        public Task SetRemotePresenceAsync(string agentUri, int presenceState)
        {
            return UccManager.Call(() => _owner.Attendant.Require().SetRemotePresence(agentUri, presenceState));
        }

        internal void Sync(IEnumerable<IAgent> agents)
        {
            Mirror.Sync(_agents, agents,
                added => AgentAdded?.Invoke(this, new AgentEventArgs(_owner.Name, added)),
                removed => AgentRemoved?.Invoke(this, new AgentEventArgs(_owner.Name, removed)));
        }
    }
}
