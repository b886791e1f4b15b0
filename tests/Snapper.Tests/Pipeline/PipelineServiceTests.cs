using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Snapper.Tests.Configuration;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service;
using Xunit;

namespace Snapper.Tests.Pipeline
{
    /// <summary>
    /// Runs alone: one pipe listens per process, as in the program, and its socket is placed in a
    /// temp folder of its own by pointing TMPDIR there while these tests run.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class PipelineCollection : ICollectionFixture<RunningSnapper>
    {
        public const string Name = "Pipeline";
    }

    /// <summary>
    /// The running Snapper as these tests see it: its configuration with the defaults, a signed-in
    /// agent, a contact centre whose DCI manager notes each dial, all in the container where the
    /// program's services look them up; and PipelineService listening as MainViewModel starts it.
    /// </summary>
    public sealed class RunningSnapper : IDisposable
    {
        public const string AgentSipUri = "sip:agent@contoso.com";

        private readonly string _temp = Environment.GetEnvironmentVariable("TMPDIR");
        private readonly TempFolder _folder = new();

        public RunningSnapper()
        {
            // Named pipes on Linux are sockets in the temp folder.
            Environment.SetEnvironmentVariable("TMPDIR", _folder.Path);

            Configuration = new ConfigurationService();
            Configuration.Initialize(_folder.File("config.xml"), new SnapperMigration());

            TestServices.Set<IConfigurationService>(Configuration);
            TestServices.Set<IIdentityService>(new SignedInAgent());
            TestServices.Set<IDciManager>(Dci);

            new PipelineService().RegisterServer();
        }

        public ConfigurationService Configuration { get; }

        public DialRecorder Dci { get; } = new();

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TMPDIR", _temp);
            _folder.Dispose();
        }

        private sealed class SignedInAgent : IIdentityService
        {
            public ISelf Self => null;

            public ClientType ClientType => ClientType.Skype4Business;

            public bool IsLoggedOn => true;

            public string AgentSipUri => RunningSnapper.AgentSipUri;

            public string AgentDisplayName => "Agent";
        }
    }

    public sealed class DialRecorder : IDciManager
    {
        public BlockingCollection<(string Agent, string Endpoint)> Dials { get; } = new();

        public Task DialAsync(string agentSipUri, string endpoint)
        {
            Dials.Add((agentSipUri, endpoint));
            return Task.CompletedTask;
        }
    }

    [Collection(PipelineCollection.Name)]
    public class PipelineServiceTests
    {
        private const int _TIMEOUT = 5000;

        private readonly RunningSnapper _snapper;

        public PipelineServiceTests(RunningSnapper snapper)
        {
            _snapper = snapper;
        }

        [Fact]
        public void A_second_instance_hands_its_link_to_the_running_one_which_dials_it_once_confirmed()
        {
            var notices = new BlockingCollection<HeaderNotificationMessage>();
            var recipient = new object();
            WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(recipient, (r, m) => notices.Add(m));
            try
            {
                // What RegisterClient hands over for a second sender, from a PipelineService of its own.
                new PipelineService().Send(new PipelineMessage(PipelineMessageType.Call, new[] { "tel:+31201234567" }), _TIMEOUT);

                Assert.True(notices.TryTake(out var notice, _TIMEOUT));
                Assert.Equal(NotificationType.Confirm, notice.Type);
                Assert.Equal(ChangeActionType.Add, notice.Action);
                Assert.Equal("ConfirmCallCommand", Assert.IsType<NotificationSource>(notice.NotificationSource).Name);
                Assert.EndsWith(" +31201234567", notice.Text);
                Assert.Empty(_snapper.Dci.Dials);

                // The notification bar's confirm button answers with the source name only.
                WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource("ConfirmCallCommand", "")));
                Assert.True(_snapper.Dci.Dials.TryTake(out var dial, _TIMEOUT));
                Assert.Equal((RunningSnapper.AgentSipUri, "tel:+31201234567"), dial);

                // A confirmation is spent by its dial; another one finds nothing to call.
                WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource("ConfirmCallCommand", "")));
                Assert.Empty(_snapper.Dci.Dials);
            }
            finally
            {
                WeakReferenceMessenger.Default.Unregister<HeaderNotificationMessage>(recipient);
            }
        }

        [Fact]
        public void With_SkipConfirmClickToDial_a_link_of_another_scheme_is_dialled_at_once()
        {
            var skip = _snapper.Configuration.GerneralModule.Value("SkipConfirmClickToDial");
            skip.Value = bool.TrueString;
            var notices = new BlockingCollection<HeaderNotificationMessage>();
            var recipient = new object();
            WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(recipient, (r, m) => notices.Add(m));
            try
            {
                new PipelineService().Send(new PipelineMessage(PipelineMessageType.Call, new[] { "callto://%2B31201234567/" }), _TIMEOUT);

                Assert.True(_snapper.Dci.Dials.TryTake(out var dial, _TIMEOUT));
                Assert.Equal((RunningSnapper.AgentSipUri, "tel:+31201234567"), dial);
                Assert.Empty(notices);
            }
            finally
            {
                WeakReferenceMessenger.Default.Unregister<HeaderNotificationMessage>(recipient);
                skip.Value = bool.FalseString;
            }
        }
    }
}
