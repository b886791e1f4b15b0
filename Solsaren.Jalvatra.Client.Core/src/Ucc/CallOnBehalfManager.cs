/*
 * Joins the call-on-behalf managers of every added contact centre: Endpoints concatenates their
 * endpoints, three events are relayed from each through the base class, and each request goes to
 * one contact centre, the one passed in or the one the endpoint names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.Ucc
{
    /// <summary>
    /// The endpoints of every added contact centre, shown side by side; each names its contact
    /// centre, and making one active goes to that contact centre.
    /// </summary>
    internal class CallOnBehalfManager : UccManagerAggregate, ICallOnBehalfManager
    {
        public CallOnBehalfManager(Core core) : base(core, fromSelectedOnly: false)
        {
        }

        public event EventHandler<UccEndpointsEventArgs> UccEndpointsAdded;

        public event EventHandler<UccEndpointsEventArgs> UccEndpointsRemoved;

        public event EventHandler<ActiveUccEndpointEventArgs> ActiveUccEndpointChanged;

        /// <summary>
        /// A contact centre without a manager, or with null Endpoints, adds nothing; two centres
        /// holding 2 and 3 endpoints give 5. ToList returns a snapshot.
        /// </summary>
        public IEnumerable<IUccEndpoint> Endpoints => UccManagers
            .Select(u => u.CallOnBehalfManager)
            .Where(c => c != null)
            .SelectMany(c => c.Endpoints ?? Enumerable.Empty<IUccEndpoint>())
            .ToList();

        public async Task GetEndpointsAsync(IUccManager uccManager, string agentSipUri)
        {
            await uccManager.CallOnBehalfManager.GetEndpointsAsync(uccManager, agentSipUri);
        }

        public async Task SetActiveEndpointAsync(string loginUri, IUccEndpoint endpoint)
        {
            // Names match case-insensitively and the first match wins; with no match nothing is
            // sent and InvalidOperationException is thrown.
            var uccManager = UccManagers.FirstOrDefault(u => string.Equals(u.Name, endpoint.UccName, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"No contact centre {endpoint.UccName} is added");

            await uccManager.CallOnBehalfManager.SetActiveEndpointAsync(loginUri, endpoint);
        }

        protected override void Subscribe(IUccManager uccManager)
        {
            var callOnBehalfManager = uccManager.CallOnBehalfManager;
            // Such a contact centre is attached without relaying any events.
            if (callOnBehalfManager == null)
            {
                return;
            }

            // The last lambda reads the event's current handlers each time it is called, rather
            // than those present when Subscribe ran; the remove action lets the base class undo
            // the subscription.
            Relay<UccEndpointsEventArgs>(uccManager, h => callOnBehalfManager.UccEndpointsAdded += h, h => callOnBehalfManager.UccEndpointsAdded -= h, () => UccEndpointsAdded);
            Relay<UccEndpointsEventArgs>(uccManager, h => callOnBehalfManager.UccEndpointsRemoved += h, h => callOnBehalfManager.UccEndpointsRemoved -= h, () => UccEndpointsRemoved);
            Relay<ActiveUccEndpointEventArgs>(uccManager, h => callOnBehalfManager.ActiveUccEndpointChanged += h, h => callOnBehalfManager.ActiveUccEndpointChanged -= h, () => ActiveUccEndpointChanged);
        }
    }
}
