using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Snapper.Tests.Configuration;
using Solsaren.Jalvatra.Client.Adapter.Teams;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.Core.System.PluginManager;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Plugin.TeamsPresence.ViewModel;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using Xunit;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;
using RetrievalType = Solsaren.Jalvatra.Plugin.TeamsPresence.Enum.TeamsPresenceRetrievalType;
using TeamsPresencePlugin = Solsaren.Jalvatra.Plugin.TeamsPresence.Plugin;
using UserControl = System.Windows.Controls.UserControl;

namespace Snapper.Tests.Plugins
{
    /// <summary>
    /// Runs alone: the plug-in finds the program's services in Ioc.Default and tells the program
    /// of the presence on WeakReferenceMessenger.Default. Its presence loop never ends, so the
    /// loops of earlier tests keep running; each test listens to its own plug-in only.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class TeamsPresenceCollection
    {
        public const string Name = "TeamsPresence";
    }

    /// <summary>
    /// From the plug-in host on: Plugin.Init with the selected contact centre started runs the
    /// presence loop every PresenceInterval seconds. The tests return a Task: after a void test xunit
    /// waits for the async void handlers started while it ran, and the loop one of them runs never ends. On this machine no Teams desktop client is
    /// registered (the registry is Windows-only), as on a PC without one.
    /// </summary>
    [Collection(TeamsPresenceCollection.Name)]
    public sealed class TeamsPresencePluginTests : IDisposable
    {
        private const string AgentSipUri = "sip:agent@contoso.com";
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(5);

        private readonly TempFolder _folder = new();
        private readonly ContactCentre _centre;
        private readonly TeamsAdapter _teams;
        private readonly ProgramCore _core = new();
        private readonly ConfigurationService _configurationService = new();
        private readonly BlockingCollection<UserPresenceMessage> _messages = new();
        private TeamsPresencePlugin _plugin;

        public TeamsPresencePluginTests()
        {
            var hubAddress = $"http://teams-presence-{Guid.NewGuid():N}.test";
            _centre = ContactCentre.Open(hubAddress, "North");
            _centre.AddAgent(AgentSipUri, "Agent", UccRole.Formal | UccRole.CallCenterAgent);

            _configurationService.Initialize(_folder.File("config.xml"), new SnapperMigration());
            _configurationService.CreateConfigDirectory();
            _configurationService.PreferedModule.Value("SelectedUcc").Value = "North";
            _configurationService.PreferedModule.Commit();

            // The program signed in to Teams (App's IClient), as the agent the contact centre knows.
            var account = new TeamsUser("Agent@contoso.com", "agent@contoso.com", AgentSipUri, "Agent");
            var identity = new IdentityModel(Guid.NewGuid(), new TeamsAuthenticationProvider { Account = account }, IdentityType.Teams)
            {
                ClientId = Guid.NewGuid().ToString()
            };
            _teams = new TeamsAdapter(identity);
            _teams.ConnectAsync().Wait();
            _teams.StartAsync().Wait();
            _core.Setup(_teams.Self);

            TestServices.Set<IConfigurationService>(_configurationService);
            TestServices.Set<IIdentityService>(new SnapperIdentityService(_core, ClientType.Teams, _configurationService));
            TestServices.Set<IClient>(_teams);

            var uccManagerInfo = new UccManagerInfo("North");
            uccManagerInfo.Services.Add(new UccServiceInfo(hubAddress + "/AttendantService", "North", null, ServiceInfoType.CallControl));
            uccManagerInfo.Services.Add(new UccServiceInfo(hubAddress + "/DashboardService", "North", null, ServiceInfoType.Dashboard));
            var uccManager = _core.CreateUccManager(uccManagerInfo, CancellationToken.None, null);
            uccManager.InitAsync().Wait();
            uccManager.ConnectAsync().Wait();
            uccManager.StartAsync(CancellationToken.None).Wait();
            _core.AddUccManager(uccManager);

            WeakReferenceMessenger.Default.Register<UserPresenceMessage>(this, (recipient, message) =>
            {
                if (message.Sender == _plugin)
                {
                    _messages.Add(message);
                }
            });
        }

        private Agent Agent => _centre.FindAgent(AgentSipUri);

        [Fact]
        public async Task In_Auto_the_Teams_presence_from_Graph_reaches_the_selected_contact_centre_when_it_changes_and_the_program_every_interval()
        {
            var configModule = Start(RetrievalType.Auto);

            var first = Next(m => m.Presence == Presence.Available);
            Assert.Equal((3500, ""), (first.Code, first.ActivityToken));
            Eventually(() => Agent.CsPresenceState == Presence.Available);

            _teams.SetPresence(TeamsAvailability.Busy, TeamsActivity.InACall);
            var inACall = Next(m => m.Presence == Presence.InACall);
            Assert.Equal((6500, "on-the-phone"), (inACall.Code, inACall.ActivityToken));
            Eventually(() => Agent.CsPresenceState == Presence.Busy && Agent.ActivityToken == "on-the-phone");

            _teams.SetPresence(TeamsAvailability.DoNotDisturb, TeamsActivity.Presenting);
            Next(m => m.Presence == Presence.Busy);
            Eventually(() => Agent.CsPresenceState == Presence.Busy && Agent.ActivityToken == string.Empty);

            // Busy again, with another token: the program is told, the contact centre is not.
            _teams.SetPresence(TeamsAvailability.Busy, TeamsActivity.InAConferenceCall);
            Next(m => m.ActivityToken == "in-a-conference");
            Next(m => true);
            Assert.Equal(string.Empty, Agent.ActivityToken);

            // The settings views show the plug-in's own settings.
            var viewModel = Assert.IsType<TeamsPresenceSettingsViewModel>(((UserControl)_plugin.SettingsControlV8).DataContext);
            Assert.Same(viewModel, ((UserControl)_plugin.SettingsControl).DataContext);
            Assert.Equal((RetrievalType.Auto, 1), (viewModel.SelectedRetrievalType, viewModel.PresenceInterval));
            Assert.Equal("Auto", configModule.Value(TeamsPresencePlugin.TEAMSPRESENCERETRIEVALTYPE).Value);
        }

        [Fact]
        public async Task In_Sdk_without_a_Teams_client_nothing_is_read_from_Graph_nor_pushed()
        {
            Start(RetrievalType.Sdk);

            await Task.Delay(TimeSpan.FromSeconds(1.5));

            Assert.Equal(0, _messages.Count);
            Assert.Equal(Presence.Offline, Agent.CsPresenceState);
        }

        public void Dispose()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
            _folder.Dispose();
        }

        /// <summary>
        /// The plug-in as the plug-in manager initialises it, with its module of the program's
        /// configuration holding the retrieval type and an interval of one second.
        /// </summary>
        private ConfigModule Start(RetrievalType retrievalType)
        {
            var configuration = _configurationService.Configuration;
            var configModule = new ConfigModule(typeof(TeamsPresencePlugin).FullName, null);
            configModule.AddItem(new ConfigurableValue(TeamsPresencePlugin.TEAMSPRESENCERETRIEVALTYPE, null, true, retrievalType.ToString()));
            configModule.AddItem(new ConfigurableValue(TeamsPresencePlugin.PRESENCEINTERVAL, null, true, "1"));
            configuration.AddItem(configModule);
            configuration.Commit();

            // Off the test's synchronisation context: xunit waits for the async void handlers
            // started on it, and the presence loop one of them starts never ends.
            _plugin = new TeamsPresencePlugin();
            Task.Run(() => _plugin.Init(new SolsarenClientApi(_core, configModule))).Wait();
            return configModule;
        }

        private UserPresenceMessage Next(Func<UserPresenceMessage, bool> wanted)
        {
            var deadline = Stopwatch.StartNew();
            while (_messages.TryTake(out var message, Patience - deadline.Elapsed > TimeSpan.Zero ? Patience - deadline.Elapsed : TimeSpan.Zero))
            {
                if (wanted(message))
                {
                    return message;
                }
            }

            throw new TimeoutException("The plug-in sent no such presence.");
        }

        private static void Eventually(Func<bool> condition)
        {
            var deadline = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(deadline.Elapsed < Patience, "The contact centre did not get the presence.");
                Thread.Sleep(20);
            }
        }
    }
}
