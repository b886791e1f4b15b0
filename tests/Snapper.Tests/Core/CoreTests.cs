/*
 * Drives a real Core with two FakeUccManager instances, A and B, which log every call routed to
 * them into one shared list. UccChanged selects a contact centre by name, and agent calls, the
 * agent and session lists and session events follow that selection, while agent events come from
 * every added centre. Endpoint calls go to the centre that an endpoint or an argument names.
 * CoreService is told of each add and remove once, and a new token reaches only the centres still
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Service;
using Xunit;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;

namespace Snapper.Tests.Core
{
    /// <summary>
    /// The Core as the services use it: it keeps the added contact centres, tells CoreService of
    /// each one added or removed, relays the contact centres' events and routes each call to the
    /// contact centre it concerns.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// One list serves both fakes, so the asserts see which centre took each call and in what
        /// order.
        /// </summary>
        private readonly List<string> _calls = new List<string>();
        /// <summary>
        /// xUnit creates a new test-class instance for each test, so each test starts with an empty
        /// Core.
        /// </summary>
        private readonly ProgramCore _core = new ProgramCore();
        private readonly FakeUccManager _a;
        private readonly FakeUccManager _b;

        public CoreTests()
        {
            _a = new FakeUccManager("A", _calls);
            _b = new FakeUccManager("B", _calls);
        }

        [Fact]
        public async Task A_call_goes_to_the_selected_contact_centre_and_fails_with_none_selected()
        {
            _core.AddUccManager(_a);
            _core.AddUccManager(_b);

            // The lower-case "b" selects the centre named "B", so the name match here ignores
            // case.
            _core.UccChanged("b");
            await _core.AgentManager.SetRemotePresenceAsync("sip:ada@example.com", 6500);

            Assert.Equal(new[] { "SetRemotePresence B sip:ada@example.com 6500" }, _calls);
            // Assert.Same shows that the Core hands out the selected centre's own lists, not
            // copies.
            Assert.Same(_b.Agents.List, _core.AgentManager.Agents);
            Assert.Same(_b.Sessions.List, _core.SessionManager.Sessions);

            // An empty name leaves no centre selected: the call then throws
            // InvalidOperationException and the agent list is empty.
            _core.UccChanged(string.Empty);
            await Assert.ThrowsAsync<InvalidOperationException>(() => _core.AgentManager.SetRemotePresenceAsync("sip:ada@example.com", 6500));
            Assert.Empty(_core.AgentManager.Agents);
        }

        [Fact]
        public void Agent_events_come_from_every_contact_centre_and_call_events_from_the_selected_one()
        {
            _core.AddUccManager(_a);
            _core.AddUccManager(_b);
            _core.UccChanged("A");
            var heard = new List<string>();
            _core.AgentManager.AgentAdded += (_, args) => heard.Add("agents " + args.UccName);
            _core.SessionManager.UccSessionAdded += (_, args) => heard.Add("calls " + args.UccName);

            _b.Agents.RaiseAdded();
            _b.Sessions.RaiseAdded("B");
            _a.Sessions.RaiseAdded("A");

            // A is selected, so B's session event is dropped while B's agent event still comes
            // through.
            Assert.Equal(new[] { "agents B", "calls A" }, heard);
        }

        [Fact]
        public void CoreService_hears_each_contact_centre_added_and_removed_once_and_a_removed_one_is_no_longer_heard()
        {
            var coreService = new CoreService(_core);
            var told = new List<string>();
            coreService.RegisterUccManagerAdd(u => told.Add("added " + u.Name));
            coreService.RegisterUccManagerRemoved(u => told.Add("removed " + u.Name));
            var heard = new List<string>();
            _core.AgentManager.AgentAdded += (_, args) => heard.Add(args.UccName);

            _core.AddUccManager(_a);
            // Adding the same centre a second time tells CoreService nothing, as the single "added
            // A" shows.
            _core.AddUccManager(_a);
            _core.RemoveUccManager(_a);
            // A discovered contact centre never switched on was not added: removing it tells nobody.
            _core.RemoveUccManager(_b);
            // After the removal the Core no longer relays A's agent events, so nothing is heard.
            _a.Agents.RaiseAdded();

            Assert.Equal(new[] { "added A", "removed A" }, told);
            Assert.Empty(_core.UccManagers);
            Assert.Empty(heard);
        }

        [Fact]
        public async Task Endpoints_of_every_contact_centre_are_listed_and_each_call_goes_to_the_contact_centre_it_names()
        {
            var endpointA = new FakeEndpoint("A", "sip:line-a@example.com");
            var endpointB = new FakeEndpoint("B", "sip:line-b@example.com");
            _a.Endpoints.List.Add(endpointA);
            _b.Endpoints.List.Add(endpointB);
            _core.AddUccManager(_a);
            _core.AddUccManager(_b);
            _core.UccChanged("A");

            var endpoints = _core.CallOnBehalfManager.Endpoints.ToList();
            // A is selected, yet the call goes to B because endpointB carries the UccName "B".
            await _core.CallOnBehalfManager.SetActiveEndpointAsync("sip:me@example.com", endpointB);
            // The call runs on the manager passed in, which logs its own name and then the passed
            // one, hence "B B".
            await _core.CallOnBehalfManager.GetEndpointsAsync(_b, "sip:me@example.com");

            Assert.Equal(new IUccEndpoint[] { endpointA, endpointB }, endpoints);
            Assert.Equal(new[]
            {
                "SetActiveEndpoint B sip:me@example.com sip:line-b@example.com",
                "GetEndpoints B B sip:me@example.com"
            }, _calls);
        }

        [Fact]
        public async Task Discovery_is_told_by_the_announcing_contact_centre_and_a_new_token_reaches_every_added_one()
        {
            var coreService = new CoreService(_core);
            object sender = null;
            DiscoveredUccManager discovered = null;
            coreService.RegisterDiscoverdUccManager((s, args) => { sender = s; discovered = args; });
            _core.AddUccManager(_a);
            _core.AddUccManager(_b);
            // B is removed before the token update, so only A logs UpdateConnection.
            _core.RemoveUccManager(_b);

            await coreService.DiscoverAsync(_a, "sip:me@example.com");
            await _core.UpdateAdaptersConnectionAsync(new SecurityMessage("token-2", true), "sip:me@example.com");

            // UccService takes the sender for the contact centre the discovered ones belong to.
            Assert.Same(_a, sender);
            // A announced nothing, so the list of discovered centres is empty.
            Assert.Empty(discovered.UccManagers);
            Assert.Equal(new[] { "Discover A sip:me@example.com", "UpdateConnection A token-2 sip:me@example.com" }, _calls);
        }
    }
}
