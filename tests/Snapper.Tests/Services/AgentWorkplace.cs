using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Snapper.Tests.Configuration;
using Solsaren.Jalvatra.Client.Adapter.SfB;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.Service;
using Xunit;

namespace Snapper.Tests.Services
{
    /// <summary>
    /// Runs alone: these tests put their parts in the program's container and listen on the
    /// messenger the program's services send on.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class CallsCollection
    {
        public const string Name = "Calls";
    }

    /// <summary>
    /// The agent's desk as App sets it up for Skype for Business: the configuration with its
    /// defaults in a temp folder, the client signed in, the Core over the client's conversations,
    /// the conversation service following them, and one contact centre ("Centre") whose hubs the
    /// agent is registered on, selected. The stand-ins play the client's far end and the contact
    /// centre.
    /// </summary>
    internal sealed class AgentWorkplace : IDisposable
    {
        public const string UccName = "Centre";
        public const string Skill = "Sales";

        private readonly TempFolder _folder = new();
        private readonly CancellationTokenSource _stop = new();

        private AgentWorkplace()
        {
        }

        public TempFolder Folder => _folder;

        public ConfigurationService Configuration { get; private set; }

        public Client Client { get; private set; }

        public SfbConversationManager Conversations => (SfbConversationManager)Client.ConversationManager;

        public Solsaren.Jalvatra.Client.Core.Core Core { get; private set; }

        public ConversationService ConversationService { get; private set; }

        public ContactCentre Centre { get; private set; }

        public IUccManager UccManager { get; private set; }

        /// <summary>
        /// The client's user, an agent of the contact centre.
        /// </summary>
        public string AgentSipUri { get; private set; }

        /// <summary>
        /// <paramref name="available"/>: the agent is logged on and available, so the contact
        /// centre offers it calls.
        /// </summary>
        public static async Task<AgentWorkplace> OpenAsync(UccRole roles = UccRole.Formal | UccRole.CallCenterAgent, bool available = true)
        {
            var workplace = new AgentWorkplace();
            await workplace.SetUpAsync(roles, available);
            return workplace;
        }

        /// <summary>
        /// A customer calls the skill's queue: the contact centre offers the call to the agent and
        /// calls the agent's client, where it rings.
        /// </summary>
        public async Task<(Session Session, SfbConversation Call)> CustomerCallsAsync(string customerSipUri)
        {
            var session = Centre.Call(customerSipUri, Skill);
            var call = await Conversations.RingAsync(customerSipUri, session.CallId);
            return (session, call);
        }

        /// <summary>
        /// Someone calls the agent directly, past the contact centre.
        /// </summary>
        public Task<SfbConversation> DirectCallAsync(string callerSipUri)
        {
            return Conversations.RingAsync(callerSipUri, Guid.NewGuid().ToString());
        }

        public static async Task<bool> EventuallyAsync(Func<bool> condition, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > timeout)
                {
                    return false;
                }

                await Task.Delay(20);
            }

            return true;
        }

        public void Dispose()
        {
            _stop.Cancel();
            Centre?.Close();
            _folder.Dispose();
        }

        private async Task SetUpAsync(UccRole roles, bool available)
        {
            Configuration = new ConfigurationService();
            Configuration.Initialize(_folder.File(Path.Combine("Talririx", "Snapper", "config.xml")), new SnapperMigration());
            Configuration.CreateConfigDirectory();
            TestServices.Set<IConfigurationService>(Configuration);

            Client = new Client(new IdentityModel(Guid.NewGuid(), new SfbAuthenticationProvider()));
            await Client.InitAsync();

            Core = new Solsaren.Jalvatra.Client.Core.Core();
            Core.Setup(Client.Self, Client.ContactManager, Client.ConversationManager);

            ConversationService = new ConversationService(Core);
            TestServices.Set(ConversationService);
            ConversationService.Init();

            AgentSipUri = Client.Self.Me.SipUri.Uri;
            var hub = $"http://127.0.0.1/ucc-{Guid.NewGuid():N}";
            Centre = ContactCentre.Open(hub, UccName);
            Centre.WrapUpTime = TimeSpan.Zero;
            Centre.AddAgent(AgentSipUri, "Agent", roles, new Dictionary<string, int> { [Skill] = 1 });

            var info = new UccManagerInfo(UccName);
            info.Services.Add(new UccServiceInfo(hub + "/AttendantService", "AttendantService", new IdentityModel(Guid.NewGuid(), new HubAuthenticationProvider()), ServiceInfoType.CallControl));
            info.Services.Add(new UccServiceInfo(hub + "/DashboardService", "DashboardService", new IdentityModel(Guid.NewGuid(), new HubAuthenticationProvider()), ServiceInfoType.Dashboard));
            UccManager = Core.CreateUccManager(info, _stop.Token, null);
            await UccManager.InitAsync();
            await UccManager.ConnectAsync();
            await UccManager.StartAsync(_stop.Token);
            await UccManager.RegisterConnection();
            await UccManager.RegisterAgent(AgentSipUri);
            await UccManager.UccState();
            Core.AddUccManager(UccManager);
            Core.UccChanged(UccName);

            if (available)
            {
                Centre.LogOn(AgentSipUri);
                Centre.ReportPresence(AgentSipUri, 3500);
            }
        }
    }
}
