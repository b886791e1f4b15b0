// Stand-in for the DCI (direct call initiation) manager of one contact centre of the contact-centre (UCC) hub
// adapter: a stand-in contact centre (ContactCentre) dials out for the agent on the manager's DCI skill.
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccDciManager : IDciManager
    {
        private readonly UccManager _owner;

        internal UccDciManager(UccManager owner)
        {
            _owner = owner;
        }

        public Task DialAsync(string agentSipUri, string endpoint)
        {
            return UccManager.Call(() => _owner.Attendant.Require().Dial(agentSipUri, endpoint, _owner.DCISkill));
        }
    }
}
