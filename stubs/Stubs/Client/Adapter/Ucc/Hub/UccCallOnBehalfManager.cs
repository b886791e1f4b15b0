// Stand-in for the call-on-behalf manager of one contact centre of the contact-centre (UCC) hub adapter: the lines
// of a stand-in contact centre (ContactCentre) the registered agent may call out on, and the one that is active.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccCallOnBehalfManager : ICallOnBehalfManager
    {
        private readonly UccManager _owner;
        private readonly List<IUccEndpoint> _endpoints = new List<IUccEndpoint>();
        private string _agentSipUri;

        internal UccCallOnBehalfManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<UccEndpointsEventArgs> UccEndpointsAdded;

        public event EventHandler<UccEndpointsEventArgs> UccEndpointsRemoved;

        public event EventHandler<ActiveUccEndpointEventArgs> ActiveUccEndpointChanged;

        public IEnumerable<IUccEndpoint> Endpoints => Mirror.Copy(_endpoints);

        /// <summary>
        /// The endpoints replace those asked for before.
        /// </summary>
        public Task GetEndpointsAsync(IUccManager uccManager, string agentSipUri)
        {
            return UccManager.Call(() =>
            {
                var endpoints = _owner.Attendant.Require().Endpoints(_owner.Name, agentSipUri);
                _agentSipUri = agentSipUri;
                Mirror.Sync(_endpoints, Enumerable.Empty<IUccEndpoint>(), _ => { }, removed => UccEndpointsRemoved?.Invoke(this, new UccEndpointsEventArgs(removed)));
                Mirror.Sync(_endpoints, endpoints, added => UccEndpointsAdded?.Invoke(this, new UccEndpointsEventArgs(added)), _ => { });
            });
        }

        public Task SetActiveEndpointAsync(string loginUri, IUccEndpoint endpoint)
        {
            return UccManager.Call(() => _owner.Attendant.Require().SetActiveEndpoint(loginUri, endpoint.Uri));
        }

        internal void OnActiveEndpoint(string agentSipUri, string uri)
        {
            if (!string.Equals(agentSipUri, _agentSipUri, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            UccEndpoint active = null;
            foreach (var endpoint in Endpoints.OfType<UccEndpoint>())
            {
                endpoint.Active = endpoint.Uri == uri;
                active = endpoint.Active ? endpoint : active;
            }

            if (active != null)
            {
                ActiveUccEndpointChanged?.Invoke(this, new ActiveUccEndpointEventArgs(active));
            }
        }
    }
}
