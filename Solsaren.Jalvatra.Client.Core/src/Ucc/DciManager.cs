using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// Dials out through the selected contact centre; it has no events to relay.
    /// </summary>
    internal class DciManager : UccManagerAggregate, IDciManager
    {
        public DciManager(Core core) : base(core, fromSelectedOnly: true)
        {
        }

        public async Task DialAsync(string agentSipUri, string endpoint)
        {
            await Target.DciManager.DialAsync(agentSipUri, endpoint);
        }

        protected override void Subscribe(IUccManager uccManager)
        {
        }
    }
}
