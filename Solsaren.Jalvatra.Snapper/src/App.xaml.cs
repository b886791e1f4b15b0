/*
 * Boots the WPF client and keeps its main window in step with settings and access rights. The
 * constructor reads the command line to tell whether this process was started with one argument.
 * That case forwards a protocol link; otherwise older Snapper processes in the session are ended.
 * It then loads or recreates the XML settings, builds an SfB or a Teams client from them, and
 * registers that client, the shared Core, Core's managers, services and view models with
 * Ioc.Default. OnStartup forwards the link or initializes and connects the client, sets up Core,
 * then runs Initialize unless access control is on. Window visibility follows two fields, the
 * layout type and the application-access flag, which configuration commits and SecurityMessage
 * updates change.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Solsaren.Jalvatra.Client.Adapter.SfB;
using Solsaren.Jalvatra.Client.Adapter.SfB.Contact;
using Solsaren.Jalvatra.Client.Adapter.SfB.Enums;
using Solsaren.Jalvatra.Client.Adapter.Teams;
using Solsaren.Jalvatra.Client.Core;
using Solsaren.Jalvatra.Client.Core.Interface;
using Solsaren.Jalvatra.Client.Core.System.PluginManager;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Core;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Interface.Search;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Interface.Service;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Service.ClientIntegration;
using Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;
using Solsaren.Jalvatra.Snapper.Service.SupervisorService;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static, so OnUnhandledException, which is static too, can log through it.
        /// </summary>
        private static readonly Logger _log = new Logger(nameof(App), false);

        private Core _core;
        private IClient _client;
        private ClientType _clientType;
        private IConfigurationService _configurationService;
        /// <summary>
        /// Set only in the constructor. When true, OnStartup forwards the link and returns before
        /// base.OnStartup, so no main window or locator is created.
        /// </summary>
        private readonly bool _isSecondProtocolSender;
        /// <summary>
        /// Filled by ParseCommandLine with each raw argument as both key and value; nothing else in
        /// this class reads it.
        /// </summary>
        private Dictionary<string, string> _commandLineArguments;

        private SnapperLayoutType _snapperLayoutType;
        /// <summary>
        /// Starts from the stored FeatureToggleAccessControl setting and is later replaced by each
        /// SecurityMessage. While true, OnStartup hands start-up to the security service instead of
        /// calling Initialize.
        /// </summary>
        private bool _featureToggleAccessControl;
        /// <summary>
        /// Starts as the inverse of the access toggle, so with the toggle on the user has no access
        /// until a SecurityMessage grants it, and OnActivated keeps hiding the window.
        /// </summary>
        private bool _userHasApplicationAccess;
        /// <summary>
        /// True when exactly one argument follows the executable path; set by ParseCommandLine
        /// before the constructor chooses between forwarding and single-instance handling.
        /// </summary>
        private bool _isProtocolSender;

        /// <summary>
        /// Runs its steps in dependency order. The command line is read first, so instance handling
        /// knows whether this is a protocol sender. Configuration is loaded before the client type,
        /// Teams client id, layout and language are read from it. Core and the client are created
        /// before the service provider is built, because the registration lambdas read those fields
        /// when a service is first resolved.
        /// </summary>
        public App()
        {
            // Load log4net configuration from the log4net.config file.
            log4net.Config.XmlConfigurator.Configure(new FileInfo("log4net.config"));

            // The log4net configuration must be loaded before this first log call, or its output
            // would not follow log4net.config.
            _log.Debug("ctor");

            // Initialize protocol sender flag.
            _isSecondProtocolSender = false;

            // Must run before the branch below, which reads _isProtocolSender.
            ParseCommandLine();

            var serviceCollection = new ServiceCollection();
            // Resolved in this constructor only through the provider built at the end. OnStartup
            // creates its own PipelineService directly.
            serviceCollection.AddScoped<PipelineService>();

            if (_isProtocolSender)
            {
                // If a protocol link is received, we need to check if Snapper is running.
                // If Snapper is detected, the incoming data should be sent to the already running
                // instance. An exception to this is when we detect a second instance of the protocol sender
                // itself. This flag is needed to prevent the mainwindow from showing up.
                if (CheckSnapperInstance(false))
                {
                    // Only another process's presence is checked here; nothing is killed, so the
                    // running instance stays up to receive the forwarded data.
                    _isSecondProtocolSender = true;
                }
            }
            else
            {
                // As we should at all times only have one instance, there should be an EnsureOneSnapperInstance here.
                // Only exception is when we act as a protocol handler as we want to forward the data 
                EnsureOneSnapperInstance();
            }

            // The same instance is captured by the registration lambda below, so every consumer
            // resolving IConfigurationService shares the settings loaded here.
            _configurationService = new ConfigurationService();
            serviceCollection.AddScoped<IConfigurationService>(x => _configurationService);
            // Settings live per user in the roaming application-data folder, for example under
            // C:\Users\name\AppData\Roaming\Talririx\Snapper\config.xml.
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Talririx\\Snapper\\config.xml";

            // The migration object is passed to Initialize and checked after loading, so a file
            // upgraded in memory by the migration is written back straight away.
            var migration = new SnapperMigration();
            Solsaren.Jalvatra.Configuration.Configuration config = _configurationService.Initialize(path, migration);
            // On first run the directory is missing, so it is created and the settings held by the
            // service after Initialize are saved as the new file.
            if (_configurationService.ConfigDirectoryExists())
            {
                try
                {
                    _configurationService.LoadConfiguration();
                    if (migration.IsMigrated)
                    {
                        _configurationService.SaveConfiguration();
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("error getting configuration", ex);

                    // If we fail to load the configuration, we will save the configuration. Overwriting any existing broken configuration.
                    // Not saving could result in Snapper not working on any next restart, so this forces it to work.
                    // The user would need to configure everything again.
                    _configurationService.SaveConfiguration();
                }
            }
            else
            {
                _configurationService.CreateConfigDirectory();
                _configurationService.SaveConfiguration();
            }

            // A missing ClientType setting means SfB. Any value other than UCAAS selects the Teams
            // path below.
            string clientTypeName = _configurationService.GerneralModule.Value("ClientType")?.Value;
            if (clientTypeName == null)
            {
                clientTypeName = ClientType.UCAAS.ToString();
            }
            // If the stored name is not a ClientType member, TryParse leaves the enum's default
            // value, Skype for Business, which is UCAAS.
            System.Enum.TryParse(clientTypeName, out _clientType);

            // Stays empty for SfB, where it is never used.
            var teamsClientId = string.Empty;
            if (_clientType != ClientType.UCAAS)
            {
                teamsClientId = _configurationService.GerneralModule.Value("TeamsClientId")?.Value ?? string.Empty;
                if (string.IsNullOrEmpty(teamsClientId))
                {
                    teamsClientId = "YOUR_TEAMS_CLIENT_ID";
                }
                else
                {
                    // Readable ids are GUIDs. Any other non-empty value is treated as the stored
                    // encrypted form and decrypted for use.
                    if (!Guid.TryParse(teamsClientId, out _))
                    {
                        // If teamsClientId is not a Guid, we're dealing with an encrypted
                        // client id, so we should decrypt it.
                        teamsClientId = Encryption.Decrypt(teamsClientId, 0);
                    }
                    else
                    {
                        // The ClientId is still in readable format,
                        // we should encrypt it for storage.
                        _configurationService.GerneralModule.Value("TeamsClientId").Value = Encryption.Encrypt(teamsClientId);
                        // Committing persists the encrypted value, so the next start takes the
                        // decrypt branch. The readable id is still kept in teamsClientId for this
                        // session.
                        _configurationService.GerneralModule.Commit();
                    }
                }
            }

            _featureToggleAccessControl = _configurationService.GerneralModule.GetBool("FeatureToggleAccessControl");
            // With access control off the user counts as having access at once; with it on, access
            // waits for a SecurityMessage.
            _userHasApplicationAccess = !_featureToggleAccessControl;

            string snapperLayout = _configurationService.GerneralModule.Value("SnapperLayout")?.Value;
            if (snapperLayout == null)
            {
                snapperLayout = SnapperLayoutType.Toolbar.ToString();
            }
            // The layout default is Toolbar when unset. Enum.TryParse writes the enum's default
            // value to the field when the stored text is not a member name.
            System.Enum.TryParse(snapperLayout, out _snapperLayoutType);
            // From here on, a committed change to SnapperLayout reapplies the window visibility
            // through OnCommitUpdateEvent.
            _configurationService.GerneralModule.CommitUpdateEvent += OnCommitUpdateEvent;
            Activated += OnActivated;

            if (_clientType == ClientType.UCAAS)
            {
                // Initialise clients
                var sfbIdentity = new IdentityModel(Guid.NewGuid(), new SfbAuthenticationProvider());
                // The SfB client gets a fresh identity id on every start.
                _client = new Client.Adapter.SfB.Client(sfbIdentity);
                    }
            else
            {
                // The Teams branch reads DisableTeamsAuthenticationCache as a required boolean;
                // bool.Parse accepts only text such as "True" or "false".
                bool disableTeamsAuthenticationCache = bool.Parse(_configurationService.GerneralModule.Value("DisableTeamsAuthenticationCache").Value);
                var teamsIdentity = new IdentityModel(Guid.NewGuid(), new TeamsAuthenticationProvider(disableTeamsAuthenticationCache), IdentityType.Teams);
                teamsIdentity.ClientId = teamsClientId;

                _client = new TeamsAdapter(teamsIdentity);
            }
            // Registered as a lambda over the field, so resolution returns the client chosen
            // above.
            serviceCollection.AddScoped<IClient>(x => _client);

            // Initialize Core
            _core = new Core();
            
            // Service
            serviceCollection.AddScoped<IIdentityService>(x => new SnapperIdentityService(_core, _clientType, _configurationService));
            // Core-based services share the one _core instance. They are resolved from the root
            // provider through Ioc.Default, so each scoped registration yields one shared instance
            // for the app's lifetime.
            serviceCollection.AddScoped<CoreService>(x => new CoreService(_core));
            serviceCollection.AddScoped<AgentStateService>(x => new AgentStateService(_core));
            serviceCollection.AddScoped<ConversationService>(x => new ConversationService(_core));
            serviceCollection.AddScoped<WrapUpService>(x => new WrapUpService(_core));
            serviceCollection.AddScoped<UccService>(x => new UccService(_core));
            serviceCollection.AddScoped<AgentService>(x => new AgentService(_client, _core));
            serviceCollection.AddScoped<ClientService>(x => new ClientService(_client));
            serviceCollection.AddScoped<ClientIntegrationService>(x => new ClientIntegrationService());
            serviceCollection.AddScoped<ScreenRecordingService>(x => new ScreenRecordingService());
            serviceCollection.AddScoped<AutoAnswerService>(x => new AutoAnswerService());
            serviceCollection.AddScoped<SupervisorService>(x => new SupervisorService(_core));
            serviceCollection.AddScoped<TrayIconService>(x => new TrayIconService());
            serviceCollection.AddScoped<ActionCenterService>(x => new ActionCenterService());
            serviceCollection.AddScoped<ISecurityService>(x => new SecurityService(_client, _core));
            // These map interfaces to the manager properties of Core at resolve time, so consumers
            // get the same manager objects Core uses internally.
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.ICallOnBehalfManager>(x => _core.CallOnBehalfManager);
            serviceCollection.AddScoped<IAuthenticationManager>(x => _core.AuthenticationManager);
            serviceCollection.AddScoped<IIdentityManager>(x => _core.IdentityManager);
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.IWrapUpManager>(x => _core.WrapUpManager);
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.IDciManager>(x => _core.DciManager);
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.IAgentManager>(x => _core.AgentManager);
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.IQueueManager>(x => _core.QueueManager);
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.IEmailStateManager>(x => _core.EmailStateManager);
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.IStatisticsManager>(x => _core.StatisticsManager);
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.ISessionManager>(x => _core.SessionManager);
            serviceCollection.AddScoped<IContactManager>(x => _core.ContactManager);
            serviceCollection.AddScoped<IConversationManager>(x => _core.ConversationManager);
            serviceCollection.AddScoped<ISelf>(x => _core.Self);
            serviceCollection.AddScoped<ISearchManager>(x => _core.SearchManager);
            serviceCollection.AddScoped<Solsaren.Jalvatra.Client.Interface.Ucc.IReasonCodeManager>(x => _core.ReasonCodeManager);

            // Adapter Specific
            if (_clientType == ClientType.UCAAS)
            {
                // Only the SfB path registers this GUI contact manager; under Teams, resolving it
                // from the provider finds no registration.
                serviceCollection.AddScoped<Solsaren.Jalvatra.Client.GUI.Interface.IContactManager>(x => new Client.GUI.Core.ContactManager(_core.ContactManager, false));
            }

            // Module
            serviceCollection.AddScoped<IPlugin>(x => new PluginManager(_core, _configurationService.Configuration));

            // Logs after service registration but before LogCleanup and language setup; a failure
            // is logged and does not stop start-up.
            LogApplicationVersionInformation();
            new LogCleanup();

            // Applied to the thread running this constructor, before any view model is resolved,
            // so text formatted later on that thread uses the chosen culture.
            SetUILanguage(_configurationService);

            serviceCollection.AddScoped<MainViewModel>();
            serviceCollection.AddScoped<DashboardViewModel>();
            serviceCollection.AddScoped<SettingsOverviewViewModel>();
            serviceCollection.AddScoped<CallStatisticsViewModel>();
            serviceCollection.AddScoped<CallHistoryOverviewViewModel>();
            serviceCollection.AddScoped<WrapupViewModel>();
            serviceCollection.AddScoped<AdvancedStatisticsOverviewViewModel>();
            serviceCollection.AddScoped<MainViewModelV8>();
            serviceCollection.AddScoped<SettingsOverviewViewModelV8>();

            // Ioc.Default takes this provider for the rest of the run; every GetRequiredService
            // call in this class resolves through it.
            var provider = serviceCollection.BuildServiceProvider();
            CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.ConfigureServices(provider);
        }

        /// <summary>
        /// Starts the services that need a running client. OnStartup calls it after setup when
        /// access control is off. Each Init runs in turn and only the tray icon is awaited. Plugins
        /// load last, after the UCC settings data.
        /// </summary>
        async internal Task Initialize()
        {
            CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<ConversationService>().Init();
            CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<WrapUpService>().Init();
            CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<AutoAnswerService>().Init();
            CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<SupervisorService>().Init();
            await CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<TrayIconService>().InitAsync();
            CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<SettingsOverviewViewModel>().LoadUccData();
            CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<IPlugin>().LoadAll();
        }

        /// <summary>
        /// async void is required for this override, so exceptions thrown outside the try blocks
        /// here are not caught by the caller.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            if (_isProtocolSender)
            {
                try
                {
                    // Created directly rather than from Ioc.Default, which at this point is
                    // already configured but may hold a different instance.
                    var pipe = new PipelineService();
                    // Sends the arguments over the pipe. When the flag says another protocol
                    // sender already runs, the caller returns right after.
                    pipe.RegisterClient(e.Args, Current, _isSecondProtocolSender);

                    // If this is the second instance of the protocol sender,
                    // we don't want to show the mainwindow.
                    if (_isSecondProtocolSender)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A failure to forward is only logged, and the process then continues as a
                    // full Snapper instance.
                    _log.Error("PipeClient error", ex);
                }
            }

            base.OnStartup(e);

            _log.Debug("OnStartUp");

            // Registered only after protocol forwarding, so a second protocol sender that returned
            // early never installs the handler.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            // Register view model to listen for security messages.
            WeakReferenceMessenger.Default.Register<SecurityMessage>(this, OnApplicationAccessMessage);

            // The locator (App.xaml) is made on its first look-up; it initializes the settings and
            // registers the view models' callbacks, so it must exist before any service is resolved,
            // Initialize runs or the main window binds to it.
            _ = Resources["Locator"];

            // Any failure during client init, connect or Core setup is logged and skipped, and
            // Initialize still runs below when access control is off.
            try
            {
                // Initialize
                await _client.InitAsync();

                // Teams setup without access control connects and starts the client before
                // Core.Setup, then sends a state message with the same state as both old and new
                // value.
                if (_clientType != ClientType.UCAAS)
                {
                    if (_featureToggleAccessControl)
                    {
                        await InitialiseSecurityService();
                    }
                    else
                    {
                        await _client.ConnectAsync();
                        await _client.StartAsync();

                        _core.Setup(_client.Self);
                        WeakReferenceMessenger.Default.Send(new ClientStateChangedMessage(_client.State, _client.State));
                    }
                }
                else
                {
                    // Complementing None sets every flag bit outside None, so SfB contact search
                    // covers all search fields.
                    var searchSettings = new Solsaren.Jalvatra.Client.Adapter.SfB.SearchSettings()
                    {
                        SearchFields = ~ContactSearchFields.None
                    };

                    // SfB passes its own contact and conversation managers into Core. The search
                    // provider is registered afterwards on Core's contact manager.
                    _core.Setup(_client.Self, _client.ContactManager, _client.ConversationManager);

                    var searchProvider = new SearchProvider(_core.ContactManager, searchSettings);
                    _core.SearchManager.Register(searchProvider);

                    if (_featureToggleAccessControl)
                    {
                        await InitialiseSecurityService();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Client could not be found", ex);
            }

            // With access control on, Initialize is not called here; this class only hands itself
            // to the security service in InitialiseSecurityService.
            if (!_featureToggleAccessControl)
            {
                await Initialize();
            }
        }

        /// <summary>
        /// Logs the full chain of inner exceptions at fatal level, then tries to invalidate the
        /// security tokens before the process ends.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                // Each pass logs one exception and moves to its inner one, so an exception with
                // two inner levels yields three log entries.
                do
                {
                    _log.Fatal("DomainUnhandledException", ex);
                    ex = ex.InnerException;
                } while (ex != null);
            }
            else
            {
                _log.Fatal($"DomainUnhandledException!!!");
            }

            try
            {
                // Resolving the service or calling the endpoint may throw; waiting at most 5000 ms
                // caps how long a crash can stall the shutdown.
                var securityService = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<ISecurityService>();
                Task.Run(async () =>
                {
                    await securityService.ServiceInvalidateTokensAsync();
                }).Wait(millisecondsTimeout: 5000);
            }
            catch
            {
                // We don't have anything to catch here since it may fail
                // or may timeout with the IServiceProvider and/or the call to the endpoint.
                // After waiting 5 seconds, just let the application shutdown.
            }
        }

        /// <summary>
        /// Each activation reapplies visibility: no access hides the window, otherwise the layout
        /// decides.
        /// </summary>
        private void OnActivated(object sender, System.EventArgs e)
        {
            if (!_userHasApplicationAccess)
            {
                MainWindow.Hide();
            }
            else
            {
                ChangeMainWindowVisibility();
            }
        }

        /// <summary>
        /// Looks up the Language setting by culture English name, for example "German (Germany)",
        /// comparing case-insensitively over all cultures and taking the first match. An empty
        /// value or no match leaves the current culture, and any exception is logged.
        /// </summary>
        private void SetUILanguage(IConfigurationService service)
        {
            try
            {
                ConfigModule generalSettings = service.GerneralModule;
                string languageDisplayName = generalSettings.Value("Language").Value;

                if (string.IsNullOrEmpty(languageDisplayName))
                {
                    _log.Warn("SetUILanguage - No language set, falling back to neutral language");
                    return;
                }

                System.Globalization.CultureInfo selectedCulture = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures)
                        .FirstOrDefault(c => c.EnglishName.Equals(languageDisplayName, StringComparison.OrdinalIgnoreCase));

                if (selectedCulture == null)
                {
                    _log.Warn("SetUILanguage - Culture not found, falling back to neutral language");
                    return;
                }

                System.Threading.Thread.CurrentThread.CurrentCulture = selectedCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = selectedCulture;

                _log.Info("SetUILanguage - Choosen language: " + selectedCulture.EnglishName);
            }
            catch (Exception ex)
            {
                _log.Error("SetUILanguage error", ex);
            }
        }

        /// <summary>
        /// Ends other Snapper processes in this session. If killing fails, it calls Shutdown, and
        /// the constructor still runs to its end.
        /// </summary>
        private void EnsureOneSnapperInstance()
        {
            //Ensure on one Snapper instance (only one instance per user, not per session)
            bool snapperRunning = CheckSnapperInstance(false);
            if (!snapperRunning)
            {
                return;
            }

            _log.Warn("Snapper already running in this session");

            // The second call kills every match, not only the one found first.
            bool snapperKilled = CheckSnapperInstance(true);
            if (snapperKilled)
            {
                return;
            }
            _log.Error("Multiple instances found of Jalvatra Inflight Snapper only one process per user is allowed! Could not kill old process");
            Current.Shutdown();
        }

        /// <summary>
        /// Matches any other process in the current session whose name, lowercased, contains
        /// "snapper". In check mode it stops at the first match and returns true. In kill mode it
        /// kills all matches and returns true if any were found. In kill mode an exception forces
        /// false, even if an earlier match was already killed; in check mode it keeps the value
        /// found before the error.
        /// </summary>
        private bool CheckSnapperInstance(bool killSnapperProcess)
        {
            bool snapperRunning = false;
            try
            {
                var currentProcess = Process.GetCurrentProcess();
                var localByMachineName = Process.GetProcesses();

                if (localByMachineName != null && localByMachineName.Any())
                {
                    foreach (var process in localByMachineName)
                    {
                        // Comparing session ids limits the check to the current Windows session,
                        // so other users' sessions on the same machine are ignored.
                        if (process.ProcessName.ToLower().Contains("snapper")
                        && process.SessionId == currentProcess.SessionId
                        && process.Id != currentProcess.Id)
                        {
                            if (killSnapperProcess)
                            {
                                process.Kill();
                                snapperRunning = true;
                            }
                            else
                            {
                                snapperRunning = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("CheckSnapperInstance error", ex);
                if (killSnapperProcess)
                {
                    snapperRunning = false;
                }
            }
            return snapperRunning;
        }

        /// <summary>
        /// Logs the app's architecture and version and the version of the loaded client core
        /// assembly. If that assembly is not loaded, FirstOrDefault returns null, and the exception
        /// from GetName is caught and logged.
        /// </summary>
        private void LogApplicationVersionInformation()
        {
            try
            {
                var assemblyName = Assembly.GetExecutingAssembly().GetName();
                string processArchitecture = assemblyName.ProcessorArchitecture.ToString();
                string applicationVersion = assemblyName.Version.ToString();
                string coreVersion = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(x => string.Equals(x.ManifestModule.Name, "Solsaren.Jalvatra.Client.Core.dll", StringComparison.OrdinalIgnoreCase))
                    .GetName().Version.ToString();
                if (string.IsNullOrEmpty(processArchitecture) || string.IsNullOrEmpty(applicationVersion) || string.IsNullOrEmpty(coreVersion))
                {
                    return;
                }

                _log.Info("##################################################");
                _log.Info("Jalvatra Snapper " + processArchitecture.ToLower() + " v" + applicationVersion);
                _log.Info("Jalvatra.Client.Core v" + coreVersion);
                _log.Info("##################################################");
            }
            catch (Exception ex)
            {
                _log.Error("LogApplicationVersionInformation error", ex);
            }
        }

        /// <summary>
        /// Environment.GetCommandLineArgs includes the executable path as the first element, so one
        /// passed argument gives length 2 and marks a protocol sender.
        /// </summary>
        private void ParseCommandLine()
        {
            // Parse command line arguments from args.
            _commandLineArguments = new Dictionary<string, string>();

            var args = Environment.GetCommandLineArgs();

            // Initialize protocol sender flag.
            // If exactly one command line argument is specified besides the executable path,
            // we are assuming we are starting as a windows protocol sender.
            _isProtocolSender = args.Length == 2;

            for (int i = 0; i < args.Length; i++)
            {
                // The Add call throws on a repeated argument, which would fail the constructor.
                _commandLineArguments.Add(args[i], args[i]);
            }
        }

        /// <summary>
        /// Passes this App to the security service, which decides access through it; access changes
        /// come back to this class as SecurityMessage.
        /// </summary>
        private async Task InitialiseSecurityService()
        {
            // Initialize the security service.
            var securityService = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<ISecurityService>();
            await securityService.ServiceInitAsync(this);
        }

        /// <summary>
        /// Sends a "close" message to the tray icon when the Windows session ends.
        /// </summary>
        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            _log.Info("Shutdown initiated");
            WeakReferenceMessenger.Default.Send(new TrayIconMessage("close"));
        }

        /// <summary>
        /// Shows the window only in Toolbar layout and hides it for any other layout; does nothing
        /// before a main window exists.
        /// </summary>
        private void ChangeMainWindowVisibility()
        {
            if (MainWindow != null)
            {
                if (_snapperLayoutType == SnapperLayoutType.Toolbar)
                {
                    MainWindow.Show();
                }
                else
                {
                    MainWindow.Hide();
                }
            }
        }

        /// <summary>
        /// Applies access changes only in Toolbar layout; in other layouts the window is left as it
        /// is. Show is skipped when the window is already visible.
        /// </summary>
        private void ChangeMainWindowVisibilityWithApplicationAccess()
        {
            if (MainWindow != null && _snapperLayoutType == SnapperLayoutType.Toolbar)
            {
                if (_userHasApplicationAccess)
                {
                    if (!MainWindow.IsVisible)
                    {
                        MainWindow.Show();
                    }
                }
                else
                {
                    MainWindow.Hide();
                }
            }
        }

        /// <summary>
        /// Both flags are replaced with the message's values before visibility is recomputed, so a
        /// later OnActivated uses the new access state.
        /// </summary>
        private void OnApplicationAccessMessage(object recipient, SecurityMessage message)
        {
            _featureToggleAccessControl = message.FeatureToggleAccessControl;
            _userHasApplicationAccess = message.UserHasApplicationAccess;

            ChangeMainWindowVisibilityWithApplicationAccess();
        }

        private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs args)
        {
            if (args.CommitUpdates == null || !args.CommitUpdates.Any())
            {
                return;
            }

            // Only the first Update entry for SnapperLayout counts, matched by name without regard
            // to case; other changed settings in the same commit are ignored here.
            var snapperLayoutUpdate = args.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Update && u.ConfigurableItem.Name.Equals("SnapperLayout", StringComparison.OrdinalIgnoreCase));
            if (snapperLayoutUpdate == null)
            {
                return;
            }

            try
            {
                // If the item is not a ConfigurableValue, the cast yields null and the exception
                // is logged. An unrecognized name sets the enum default before visibility is
                // reapplied.
                System.Enum.TryParse((snapperLayoutUpdate.ConfigurableItem as ConfigurableValue).Value, out _snapperLayoutType);
                ChangeMainWindowVisibility();
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
            }
        }
    }
}
