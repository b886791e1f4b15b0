using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Snapper.Tests.Configuration;
using Solsaren.Jalvatra.Client.Adapter.SfB;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Client.Security;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Interface.Service;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using Xunit;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;

namespace Snapper.Tests.Services
{
    /// <summary>
    /// Runs alone: the services look their parts up in Ioc.Default and talk over
    /// WeakReferenceMessenger.Default, which every test class shares.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class ServicesCollection
    {
        public const string Name = "Services";
    }

    /// <summary>
    /// The program's services as App joins them for Skype for Business: the client signed in, the
    /// Core set up with it, the services made with that Core and put where they look each other up,
    /// ConversationService and WrapUpService initialised. The contact centres a test opens play the
    /// server, at addresses of their own, and close with it. A contact centre the settings configure
    /// is in the configuration's UCC module (Configure).
    /// </summary>
    internal sealed class SnapperServices : IDisposable
    {
        private readonly TempFolder _folder = new();
        private readonly List<ContactCentre> _centres = new();
        private readonly CancellationTokenSource _uccTokens = new();

        private SnapperServices()
        {
            Configuration = new ConfigurationService();
            Configuration.Initialize(_folder.File("config.xml"), new SnapperMigration());
            Client = new Client(new IdentityModel(Guid.NewGuid(), new SfbAuthenticationProvider()));
            Core = new ProgramCore();
        }

        public ConfigurationService Configuration { get; }

        public Client Client { get; }

        public ProgramCore Core { get; }

        public IIdentityService Identity { get; private set; }

        public CoreService CoreService { get; private set; }

        public AgentStateService AgentStateService { get; private set; }

        public ConversationService ConversationService { get; private set; }

        public WrapUpService WrapUpService { get; private set; }

        public UccService UccService { get; private set; }

        public AgentService AgentService { get; private set; }

        /// <summary>
        /// The signed-in user, as the contact centres know the agent.
        /// </summary>
        public string Me => Identity.AgentSipUri;

        public static async Task<SnapperServices> StartAsync()
        {
            var snapper = new SnapperServices();
            TestServices.Set<IConfigurationService>(snapper.Configuration);
            TestServices.Set<ISecurityService>(new AccessControlOff());

            // OnStartup: the client, then the Core with its user, contacts and conversations.
            await snapper.Client.InitAsync();
            snapper.Core.Setup(snapper.Client.Self, snapper.Client.ContactManager, snapper.Client.ConversationManager);

            snapper.Identity = new SnapperIdentityService(snapper.Core, ClientType.UCAAS, snapper.Configuration);
            TestServices.Set(snapper.Identity);
            snapper.CoreService = new CoreService(snapper.Core);
            TestServices.Set(snapper.CoreService);
            snapper.AgentStateService = new AgentStateService(snapper.Core);
            snapper.ConversationService = new ConversationService(snapper.Core);
            TestServices.Set(snapper.ConversationService);
            snapper.WrapUpService = new WrapUpService(snapper.Core);
            snapper.UccService = new UccService(snapper.Core);
            snapper.AgentService = new AgentService(snapper.Client, snapper.Core);

            // Initialize, and ViewModelLocator's joins of the services.
            snapper.ConversationService.Init();
            snapper.WrapUpService.Init();
            snapper.UccService.RegisterOnUccChanged(snapper.AgentService.ConfigureUcc);
            return snapper;
        }

        /// <summary>
        /// A contact centre at an address of its own on the host, with the signed-in user as a formal
        /// agent of the skill "Sales".
        /// </summary>
        public ContactCentre Open(string name = "Centre", string host = "127.0.0.1")
        {
            var centre = ContactCentre.Open("http://" + host + "/" + Guid.NewGuid().ToString("N"), name);
            _centres.Add(centre);
            centre.AddAgent(Me, "Me", UccRole.Formal | UccRole.CallCenterAgent, new Dictionary<string, int> { ["Sales"] = 5 });
            return centre;
        }

        /// <summary>
        /// The settings of the contact centre of this name, as the UCC settings keep them.
        /// </summary>
        public ConfigurableGroup Configure(string name, bool isUpdateAgentPresence)
        {
            var group = new ConfigurableGroup(Guid.NewGuid().ToString("N"), null);
            group.AddItem(new ConfigurableValue("Name", null, false, name));
            group.AddItem(new ConfigurableValue("IsUpdateAgentPresence", null, false, isUpdateAgentPresence.ToString()));
            Configuration.UccConfigModule.AddItem(group);
            group.Commit();
            return group;
        }

        /// <summary>
        /// The configured contact centre as the settings build it: its dashboard and attendant hubs,
        /// each signed in as the Windows user.
        /// </summary>
        public static UccManagerInfo Info(string name, string hubAddress)
        {
            var info = new UccManagerInfo(name);
            info.Services.Add(new UccServiceInfo(hubAddress + "/DashboardService", name, new IdentityModel(Guid.NewGuid(), new HubAuthenticationProvider()), ServiceInfoType.Dashboard));
            info.Services.Add(new UccServiceInfo(hubAddress + "/AttendantService", name, new IdentityModel(Guid.NewGuid(), new HubAuthenticationProvider()), ServiceInfoType.CallControl));
            return info;
        }

        /// <summary>
        /// The settings' part for a configured contact centre: created through UccService,
        /// initialised, connected, started and registered; then selected, as the selection does.
        /// </summary>
        public async Task<IUccManager> ConnectAsync(ContactCentre centre)
        {
            var uccManager = UccService.CreateUccManager(Info(centre.Name, centre.HubAddress), _uccTokens.Token);
            await uccManager.InitAsync();
            await uccManager.ConnectAsync();
            await uccManager.StartAsync(_uccTokens.Token);
            await UccService.Register(uccManager);
            UccService.OnUccChanged(uccManager);
            return uccManager;
        }

        public void Dispose()
        {
            _uccTokens.Cancel();
            _centres.ForEach(c => c.Close());
            WeakReferenceMessenger.Default.UnregisterAll(UccService);
            WeakReferenceMessenger.Default.UnregisterAll(AgentService);
            _folder.Dispose();
        }

        /// <summary>
        /// The header notifications sent until it is disposed.
        /// </summary>
        internal sealed class HeaderNotifications : IDisposable
        {
            public HeaderNotifications()
            {
                WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(this, (_, message) => Messages.Enqueue(message));
            }

            public ConcurrentQueue<HeaderNotificationMessage> Messages { get; } = new();

            public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        /// <summary>
        /// The security service as App has it with access control off: its token manager gives
        /// the contact centres a message that lets the user in.
        /// </summary>
        private sealed class AccessControlOff : ISecurityService
        {
            public SecurityTokenManager SecurityTokenManager { get; } = new SecurityTokenManager(new SecurityClient(string.Empty), false);

            public Task ServiceInitAsync(System.Windows.Application app) => throw new NotSupportedException();

            public Task ServiceLogoutAsync(bool isClosingApplication = false) => throw new NotSupportedException();

            public Task ServiceInvalidateTokensAsync() => throw new NotSupportedException();
        }
    }
}
