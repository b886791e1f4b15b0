/*
 * Checks UccService against test contact centres opened through SnapperServices. Covered are
 * creating, connecting and registering a UccManager, and a hub address nobody serves. Further
 * tests cover discovery from a saved settings entry, starting and stopping the agent, including a
 * stop the server asks to confirm, switching the selected contact centre, and removing one
 * together with those it discovered. Every test starts its own services and disposes them with
 * using, and the class joins ServicesCollection, so xUnit never runs it in parallel with the other
 * members of that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.ViewModel;
using StringResources = Solsaren.Jalvatra.Snapper.Resources.Properties.Resources;
using Xunit;

namespace Snapper.Tests.Services
{
    /// <summary>
    /// The contact centres the settings configure, through UccService, and the agent's
    /// start and stop through it, with the stand-in contact centre as the server.
    /// </summary>
    [Collection(ServicesCollection.Name)]
    public class UccServiceTests
    {
        [Fact]
        public async Task A_configured_contact_centre_connects_registers_the_agent_and_is_announced_as_added()
        {
            using var snapper = await SnapperServices.StartAsync();
            var centre = snapper.Open();
            var added = new List<IUccManager>();
            // The add callback receives each manager at the moment CreateUccManager builds it.
            snapper.CoreService.RegisterUccManagerAdd(added.Add);
            var states = new List<(string Ucc, bool Formal, bool Active)>();
            snapper.AgentStateService.RegisterOnAgentStateChanged((ucc, args) => states.Add((ucc, args.Formal, args.Active)));
            var timedOut = new List<HubConnectionTimedOutEventArgs>();
            snapper.UccService.RegisterHubConnectionTimedOut(timedOut.Add);
            // Collects the header notifications raised while it is alive, so an empty list means
            // no error was shown.
            using var notices = new SnapperServices.HeaderNotifications();
            using var tokens = new CancellationTokenSource();

            var uccManager = snapper.UccService.CreateUccManager(SnapperServices.Info("Centre", centre.HubAddress), tokens.Token);
            Assert.Same(uccManager, Assert.Single(added));
            // The lookup ignores case: the manager named "Centre" is found as "centre".
            Assert.Same(uccManager, snapper.UccService.FindUccManager("centre"));

            // Init, connect and start must run in this order before both the attendant and the
            // dashboard service report Started.
            await uccManager.InitAsync();
            await uccManager.ConnectAsync();
            await uccManager.StartAsync(tokens.Token);
            Assert.Equal(State.Started, uccManager.AttendantServiceState);
            Assert.Equal(State.Started, uccManager.DashboardServiceState);

            // Registered, the attendant hub speaks for the agent: its state now, its changes later.
            await snapper.UccService.Register(uccManager);
            // Registering reports the agent's current state straight away, formal but not active.
            // The centre's LogOn then arrives as a change to active.
            Assert.Equal(("Centre", true, false), Assert.Single(states));
            centre.LogOn(snapper.Me);
            Assert.Equal(("Centre", true, true), states.Last());

            Assert.Empty(timedOut);
            Assert.Empty(notices.Messages);
        }

        [Fact]
        public async Task A_contact_centre_at_an_address_nobody_serves_times_out_and_fails_to_register()
        {
            using var snapper = await SnapperServices.StartAsync();
            var timedOut = new List<HubConnectionTimedOutEventArgs>();
            snapper.UccService.RegisterHubConnectionTimedOut(timedOut.Add);
            using var notices = new SnapperServices.HeaderNotifications();
            var hubAddress = "http://127.0.0.1/" + Guid.NewGuid().ToString("N");

            var uccManager = snapper.UccService.CreateUccManager(SnapperServices.Info("Nowhere", hubAddress), CancellationToken.None);
            await uccManager.InitAsync();
            await uccManager.ConnectAsync();

            // Both hubs under the address, AttendantService and DashboardService, report a
            // timeout. They are sorted by URL because the order of the two reports is not fixed.
            Assert.Equal(new[] { (hubAddress + "/AttendantService", HubConnectionTimedOutState.TimedOut), (hubAddress + "/DashboardService", HubConnectionTimedOutState.TimedOut) },
                timedOut.Select(t => (t.Url, t.TimedOutState)).OrderBy(t => t.Url));
            // After the timeout the attendant service is TemporarilyNotAvailable rather than
            // failed.
            Assert.Equal(State.TemporarilyNotAvailable, uccManager.AttendantServiceState);

            await snapper.UccService.Register(uccManager);
            var notice = Assert.Single(notices.Messages);
            Assert.Equal(NotificationType.Error, notice.Type);
            // The failed registration shows one error whose text is the resource message, a space
            // and the contact centre's name.
            Assert.Equal(StringResources.Service_RegisterUCCFailed + " Nowhere", notice.Text);
        }

        [Fact]
        public async Task A_new_contact_centre_saved_with_auto_discovery_on_finds_the_one_it_announces()
        {
            using var snapper = await SnapperServices.StartAsync();
            var main = snapper.Open("Main", "main.contoso.com");
            // Main announces Branch, so discovery from Main should produce a manager for Branch.
            main.Announce(snapper.Open("Branch"));
            using var tokens = new CancellationTokenSource();

            // The settings page: the new entry named, given its host and auto-discovery, saved; then its manager built.
            var ucc = new UccSettingsItemViewModel(new ConfigurableGroup(Guid.NewGuid().ToString(), null), snapper.UccService);
            ucc.SettingInformation["Name"].Value = "Main";
            ucc.UccHost = main.HubAddress.Substring("http://".Length);
            ucc.SettingInformation["IsAutodiscover"].Value = true;
            Assert.True(ucc.Save());
            // The task is given the manager built from the same name and address the entry was
            // saved with.
            ucc.InitializeTask(snapper.UccService.CreateUccManager(SnapperServices.Info("Main", main.HubAddress), tokens.Token), tokens.Token);

            // Discovery waits up to five seconds for the attendant hub to take registrations.
            Assert.True(await AgentWorkplace.EventuallyAsync(() => snapper.UccService.FindUccManager("Branch") != null, TimeSpan.FromSeconds(6)));
        }

        [Fact]
        public async Task Starting_and_stopping_reach_the_contact_centre_and_a_stop_it_asks_to_confirm_goes_through_once_confirmed()
        {
            using var snapper = await SnapperServices.StartAsync();
            var centre = snapper.Open();
            var uccManager = await snapper.ConnectAsync(centre);
            var states = new List<(string Ucc, bool Active)>();
            snapper.AgentStateService.RegisterOnAgentStateChanged((ucc, args) => states.Add((ucc, args.Active)));
            using var notices = new SnapperServices.HeaderNotifications();

            // The selection's start button.
            var started = await snapper.UccService.ChangeAgentState(uccManager, AgentState.FormalActive);
            // Starting marks the agent active at the centre and raises a single state change.
            Assert.True(started.IsStarted);
            Assert.True(centre.FindAgent(snapper.Me).Active);
            Assert.Equal(("Centre", true), Assert.Single(states));

            // A caller waits in Sales (the agent's client has not reported it available), where the
            // agent is the last one started: the server asks.
            centre.Call("sip:customer@example.com", "Sales");
            // With a caller waiting and this agent the last one started, the server does not stop
            // the agent yet. It answers with Confirm feedback, and the agent stays active.
            var asked = await snapper.UccService.ChangeAgentState(uccManager, AgentState.FormalInactive);
            Assert.Equal(FeedbackType.Confirm, asked.FeedbackSettingUsed);
            Assert.True(centre.FindAgent(snapper.Me).Active);
            // Its source makes it a confirm notification: the bar gives it a confirm button.
            var notice = Assert.Single(notices.Messages);
            Assert.Contains("last agent for skill Sales with calls waiting", notice.Text);
            // The notification's source carries the name ConfirmAgentLogout and the contact
            // centre's name, which is what the confirm button answers with.
            var source = Assert.IsType<NotificationSource>(notice.NotificationSource);
            Assert.Equal(("ConfirmAgentLogout", "Centre"), (source.Name, source.UCCName));

            // The notification bar's confirm button answers with the source's names.
            WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource(source.Name, source.UCCName)));
            Assert.False(centre.FindAgent(snapper.Me).Active);
            // Only after the confirmation is the agent inactive, and the state change reports it.
            Assert.Equal(("Centre", false), states.Last());
        }

        [Fact]
        public async Task The_selected_contact_centre_goes_to_every_listener_and_is_the_one_the_Core_routes_to()
        {
            using var snapper = await SnapperServices.StartAsync();
            var north = snapper.Open("North");
            var south = snapper.Open("South");
            var northManager = await snapper.ConnectAsync(north);
            var southManager = await snapper.ConnectAsync(south);
            var first = new List<IUccManager>();
            var second = new List<IUccManager>();
            // Two listeners, to show every registered listener is called for each selection.
            snapper.UccService.RegisterOnUccChanged(first.Add);
            snapper.UccService.RegisterOnUccChanged(second.Add);

            // Selecting a contact centre calls every listener and sets CurrentUccName.
            snapper.UccService.OnUccChanged(northManager);

            Assert.Same(northManager, Assert.Single(first));
            Assert.Same(northManager, Assert.Single(second));
            Assert.Equal("North", snapper.UccService.CurrentUccName);
            // The Core sends presence only to the selected contact centre: North sees Busy while
            // South stays Offline.
            await snapper.Core.AgentManager.SetRemotePresenceAsync(snapper.Me, 2);
            Assert.Equal(Presence.Busy, north.FindAgent(snapper.Me).PresenceState);
            Assert.Equal(Presence.Offline, south.FindAgent(snapper.Me).PresenceState);

            snapper.UccService.OnUccChanged(southManager);
            // A second selection reaches listeners again, so the first listener holds both
            // managers in selection order.
            Assert.Equal(new[] { northManager, southManager }, first);
            Assert.Equal("South", snapper.UccService.CurrentUccName);
        }

        [Fact]
        public async Task Removing_a_contact_centre_removes_the_ones_it_discovered()
        {
            using var snapper = await SnapperServices.StartAsync();
            var main = snapper.Open("Main");
            var branch = snapper.Open("Branch");
            main.Announce(branch);
            var mainManager = await snapper.ConnectAsync(main);
            var removed = new List<string>();
            snapper.UccService.RegisterOnUccRemoved(u => removed.Add(u.Name));

            // Discovery from Main creates a manager for the centre Main announces.
            await snapper.UccService.Discover(mainManager);
            var branchManager = snapper.UccService.FindUccManager("Branch");
            Assert.NotNull(branchManager);
            // A discovered contact centre shares its discoverer's wrapper, so both names resolve
            // to the same object.
            Assert.Same(snapper.UccService.FindUccManagerWrapper("Main"), snapper.UccService.FindUccManagerWrapper("Branch"));
            // The discovered contact centre switched on in the settings.
            snapper.UccService.AddUccManager(branchManager);

            // Removing Main also removes Branch, which it discovered, and reports Branch before
            // Main. Afterwards the Core holds no managers and Branch can no longer be found.
            snapper.UccService.RemoveUccManager(mainManager);

            Assert.Equal(new[] { "Branch", "Main" }, removed);
            Assert.Empty(snapper.Core.UccManagers);
            Assert.Null(snapper.UccService.FindUccManager("Branch"));
        }
    }
}
