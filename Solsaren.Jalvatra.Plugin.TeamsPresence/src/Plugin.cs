/*
 * Reads Teams presence and pushes it to a selected UCC manager as agent presence. Init reads two
 * settings, the retrieval type and the poll interval, builds both settings views on one view
 * model, and decides when to start a single polling loop: at once through the plugin's own
 * StateChanged event, later when the attendant service starts or a UCC manager is added, or
 * directly when no UCC is selected but the user is logged on. Each pass reads presence from the
 * local Teams client or the Graph API adapter and hands it to UpdatePresenceAsync. That method
 * broadcasts a message on every pass but sends an agent update only when the presence value
 * changes. IMConnectionState keeps the previous and current client connection state, which the
 * loop compares.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Adapter.Teams;
using Solsaren.Jalvatra.Client.Core.SDK.Interface;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Client.SDK;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using Client = Solsaren.Jalvatra.Client.Generic;
using TeamsPresence = Solsaren.Jalvatra.Client.Adapter.Teams.TeamsPresence;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence
{
    public class Plugin : ISolsarenClientPluginSettings, ISolsarenClientPlugin
    {
        /// <summary>
        /// Key looked up in the preferred configuration module to find the name of the selected UCC
        /// manager.
        /// </summary>
        private const string _uccSelection = "SelectedUcc";
        private readonly IConfigurationService _configurationService;
        private readonly IIdentityService _identityService;
        /// <summary>
        /// Holds the last presence pushed to the UCC manager. Only its Presence member is updated,
        /// and the change check compares against it.
        /// </summary>
        private readonly IMPresence _currentIMPresence;

        private ISolsarenClientApi _solsarenClientApi;
        private ConfigModule _configModule;
        private IUccManager _uccManager;
        private View.TeamsPresenceSettings _teamsPresenceSettings;
        private View.TeamsPresenceSettingsV8 _teamsPresenceSettingsV8;
        private Enum.TeamsPresenceRetrievalType _teamsPresenceRetrievalType;
        private ViewModel.TeamsPresenceSettingsViewModel _teamsPresenceSettingsViewModel;
        private Client.Adapter.Teams.TeamsAdapter _teamsAdapter;
        private OfficeIMClient _client;
        /// <summary>
        /// Poll delay in milliseconds, derived by SetInterval from the seconds setting and read
        /// again on every loop pass.
        /// </summary>
        private int _interval;
        /// <summary>
        /// Set when GetTeamsPresence starts. Every start path checks it so that only one endless
        /// polling loop runs.
        /// </summary>
        private bool _presenceRetrievalStarted;

        public static readonly string TEAMSPRESENCERETRIEVALTYPE = "TeamsPresenceRetrievalType";
        public static readonly string PRESENCEINTERVAL = "PresenceInterval";

        private static readonly Logger _log = new Logger(nameof(Plugin));

        public Plugin()
        {
            // GetRequiredService throws when a service is not registered, so the plugin must be
            // constructed after the Ioc container is configured.
            _log.Debug($"ctor {nameof(TeamsPresence)}");

            _configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();
            _identityService = Ioc.Default.GetRequiredService<IIdentityService>();
            _currentIMPresence = new IMPresence();
        }

        #region ISolsarenClientPluginSettings implementation

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public UserControl SettingsControl => _teamsPresenceSettings;
        public UserControl SettingsControlV8 => _teamsPresenceSettingsV8;

        #endregion ISolsarenClientPluginSettings implementation

        #region ISolsarenClientPlugin implementation

        private bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

        /// <summary>
        /// Returns an empty string when nobody is logged on; UpdatePresenceAsync only reads it
        /// after checking IsLoggedOn.
        /// </summary>
        private string AgentSipAddress
        {
            get
            {
                if (!IsLoggedOn)
                {
                    return string.Empty;
                }
                return _identityService.AgentSipUri;
            }
        }

        /// <summary>
        /// Keeps the task of the no-UCC start path, which otherwise would not be held anywhere.
        /// </summary>
        private Task Initialization { get; set; }

        public void Init(ISolsarenClientApi solsarenClientApi)
        {
            _log.Debug($"init {nameof(TeamsPresence)}");

            _solsarenClientApi = solsarenClientApi;
            _configModule = _solsarenClientApi.ConfigModule;

            // Ensures both settings exist with defaults before the parse below. Enum.Parse is
            // case-sensitive and throws on a value that is not a member name.
            CheckConfig(_configModule);

            _teamsPresenceRetrievalType = (Enum.TeamsPresenceRetrievalType)System.Enum.Parse(typeof(Enum.TeamsPresenceRetrievalType), _configModule.Value(TEAMSPRESENCERETRIEVALTYPE).Value);
            SetInterval(_configModule.Value(PRESENCEINTERVAL).Value);

            // Subscribed only after CheckConfig has committed any defaults, so that commit does
            // not reach the handler; the initial values are read directly just above.
            _configModule.CommitUpdateEvent += OnCommitUpdateEvent;

            // One view model is shared by the classic and the V8 settings views, so both edit the
            // same configuration module.
            _teamsPresenceSettingsViewModel = new ViewModel.TeamsPresenceSettingsViewModel();
            _teamsPresenceSettingsViewModel.Initialize(_configModule);

            _teamsPresenceSettings = new View.TeamsPresenceSettings(_teamsPresenceSettingsViewModel);
            _teamsPresenceSettingsV8 = new View.TeamsPresenceSettingsV8(_teamsPresenceSettingsViewModel);

            _client = new OfficeIMClient();

            // Subscribed before the lookup below so that a manager registered after Init can still
            // start retrieval through OnUccManagerAdded.
            _solsarenClientApi.UccManagerAdded += OnUccManagerAdded;
            _solsarenClientApi.UccManagerRemoved += OnUccManagerRemoved;

            _uccManager = GetSelectedUccManager();
            if (_uccManager == null)
            {
                _log.Warn("init No selected UCC found");
                // With no selected UCC, retrieval starts only if the user is already logged on,
                // and updates then only go out as messages.
                Initialization = InitializeTeamsPresence();
                return;
            }

            // If the attendant service is not started yet, OnStateChanged starts the loop once it
            // reports Started.
            _uccManager.StateChanged += OnStateChanged;
            if (_uccManager.AttendantServiceState == State.Started)
            {
                // Raising the plugin's own event runs OnPluginStateChanged, which starts the loop
                // without blocking Init. Any other subscribers also receive this Started to
                // Started notice.
                StateChanged += OnPluginStateChanged;
                StateChanged?.Invoke(this, new StateChangedEventArgs(State.Started, State.Started));
            }
        }

        /// <summary>
        /// Adds missing settings with defaults of Auto retrieval and a 10-second interval. Existing
        /// values are left as they are, and the module is committed only when something was added.
        /// </summary>
        private void CheckConfig(ConfigModule configModule)
        {
            if (configModule.Value(TEAMSPRESENCERETRIEVALTYPE) == null)
            {
                configModule.AddItem(new ConfigurableValue(
                    name: TEAMSPRESENCERETRIEVALTYPE,
                    description: "Which type of retrieval for presence to use",
                    betaFeature: true,
                    val: "Auto",
                    cache: true,
                    persist: true));
            }

            if (configModule.Value(PRESENCEINTERVAL) == null)
            {
                configModule.AddItem(new ConfigurableValue(
                    name: PRESENCEINTERVAL,
                    description: "Interval in seconds to check for presence",
                    betaFeature: true,
                    val: "10",
                    cache: true,
                    persist: true));
            }

            if (configModule.CommitPending)
            {
                configModule.Commit();
            }
        }

        /// <summary>
        /// Applies committed setting changes while the plugin runs. A change of retrieval type
        /// takes effect on the next loop pass. A new interval takes effect after the delay that is
        /// already running.
        /// </summary>
        private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs e)
        {
            foreach (var commit in e.CommitUpdates)
            {
                if (commit.ConfigurableItem.Name == TEAMSPRESENCERETRIEVALTYPE)
                {
                    var cv = (ConfigurableValue)commit.ConfigurableItem;
                    var teamsPresenceRetrievalType = (Enum.TeamsPresenceRetrievalType)System.Enum.Parse(typeof(Enum.TeamsPresenceRetrievalType), cv.Value);

                    // Switching to Graph drops the local client's presence subscription. Switching
                    // back needs no extra step, because the loop reconnects whenever the client is
                    // not Connected.
                    if (teamsPresenceRetrievalType == Enum.TeamsPresenceRetrievalType.Graph)
                    {
                        Disconnect();
                    }

                    _teamsPresenceRetrievalType = teamsPresenceRetrievalType;
                }

                if (commit.ConfigurableItem.Name == PRESENCEINTERVAL)
                {
                    var cv = (ConfigurableValue)commit.ConfigurableItem;
                    SetInterval(cv.Value);
                }
            }
        }

        /// <summary>
        /// Converts seconds to milliseconds. A value of zero, a negative value or text that does
        /// not parse falls back to one second. Example: "10" gives 10000, while "abc" and "-5" both
        /// give 1000.
        /// </summary>
        private void SetInterval(string value)
        {
            int.TryParse(value, out var interval);
            _interval = interval <= 0 ? 1000 : interval * 1000;
        }

        /// <summary>
        /// Creates the Graph adapter lazily. Any exception is only logged, and a later poll tries
        /// again if _teamsAdapter is still null.
        /// </summary>
        private async Task InitializeTeamsGraphAPI()
        {
            try
            {
                _log.Info($"{nameof(InitializeTeamsGraphAPI)} Initialzing connection with Teams Graph API");

                var client = Ioc.Default.GetRequiredService<IClient>();

                // Reuses the client already registered in the container when it is a TeamsAdapter;
                // in that case no connect or start is done here.
                if (client != null && client is Client.Adapter.Teams.TeamsAdapter ta)
                {
                    _log.Info($"{nameof(InitializeTeamsGraphAPI)} Using Teams Graph API connection from Snapper");
                    _teamsAdapter = ta;
                }
                else
                {
                    // A TeamsClientId that is not a valid GUID is taken to be encrypted and is
                    // decrypted. A blank value is replaced by the constant below.
                    var clientId = _configurationService.GerneralModule.Value("TeamsClientId")?.Value ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(clientId))
                    {
                        clientId = "00000000-0000-0000-0000-000000000000";
                    }
                    else
                    {
                        if (!Guid.TryParse(clientId, out _))
                        {
                            clientId = Encryption.Decrypt(clientId);
                        }
                    }

                    // Each new adapter gets a fresh random identity id tied to a Teams
                    // authentication provider.
                    var identity = new IdentityModel(Guid.NewGuid(), new TeamsAuthenticationProvider(), IdentityType.TeamsUser)
                    {
                        ClientId = clientId
                    };

                    _teamsAdapter = new Client.Adapter.Teams.TeamsAdapter(identity);

                    _log.Info($"{nameof(InitializeTeamsGraphAPI)} Connecting to Teams Graph API");
                    await _teamsAdapter.ConnectAsync();

                    _log.Info($"{nameof(InitializeTeamsGraphAPI)} Starting Teams Graph API connection");

                    // A false result is only logged as a warning; the adapter stays assigned and
                    // later polls still call GetPresence on it.
                    var startization = await _teamsAdapter.StartAsync();
                    if (startization)
                    {
                        _log.Info($"{nameof(InitializeTeamsGraphAPI)} Teams Graph API connection is started");
                    }
                    else
                    {
                        _log.Warn($"{nameof(InitializeTeamsGraphAPI)} Failed to start Teams Graph API connection");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(InitializeTeamsGraphAPI)} Error initializing Teams Graph API", ex);
            }
        }

        /// <summary>
        /// Endless polling loop, started only from the start paths above. The flag is set before
        /// the first await, so any other start path checks it and returns. Because the delay sits
        /// in finally, a failed pass still waits one interval before the next.
        /// </summary>
        private async Task GetTeamsPresence()
        {
            const string methodName = nameof(GetTeamsPresence);
            _presenceRetrievalStarted = true;
            while (true)
            {
                try
                {
                    // The retrieval type is read on every pass, so a settings change switches the
                    // source without restarting the loop.
                    if (_teamsPresenceRetrievalType == Enum.TeamsPresenceRetrievalType.Graph)
                    {
                        await GetTeamsPresenceFromGraphAPI();
                    }
                    else
                    {
                        // Tries to connect only when the client is not Connected. The next check
                        // reads the state again to see whether this attempt worked.
                        if (_client.IMConnectionState.NewState != ConnectionState.Connected)
                        {
                            _client.ConnectToIMClient();
                        }

                        if (_client.IMConnectionState.NewState != ConnectionState.Connected)
                        {
                            _log.Warn($"{methodName} Cannot connect to Microsoft Teams client");
                            // Only Auto falls back to Graph. Any other non-Graph type sends
                            // nothing on a pass where the local client cannot connect.
                            if (_teamsPresenceRetrievalType == Enum.TeamsPresenceRetrievalType.Auto)
                            {
                                _log.Info($"{methodName} Auto mode active, checking via Teams Graph API to find presence");
                                await GetTeamsPresenceFromGraphAPI();
                            }
                        }

                        if (_client.IMConnectionState.NewState == ConnectionState.Connected)
                        {
                            // Distinguishes a first connection from a reconnection. For example,
                            // after Disconnect has set Old to Connected and New to Disconnected, a
                            // successful connect leaves Old at Disconnected, which logs the
                            // reconnect message.
                            if (_client.IMConnectionState.OldState == ConnectionState.NotConnected)
                            {
                                _log.Info($"{methodName} Connected to Microsoft Teams client");
                            }
                            else if (_client.IMConnectionState.OldState == ConnectionState.Disconnected)
                            {
                                _log.Info($"{methodName} Reconnected to Microsoft Teams client");
                            }

                            // Subscribes once per connection. Setting NewState to Connected again
                            // moves Connected into OldState, so later passes skip this block until
                            // the state changes.
                            if (_client.IMConnectionState.OldState != ConnectionState.Connected)
                            {
                                _client.OnPresenceChange += OnPresenceChange;
                                _client.IMConnectionState.NewState = ConnectionState.Connected;
                            }

                            // Local presence is read on every pass as well as delivered through
                            // OnPresenceChange; the change check downstream stops duplicate agent
                            // updates.
                            await UpdatePresenceAsync(_client.GetCurrentPresenceStatus());
                        }
                        else if (_client.IMConnectionState.OldState == ConnectionState.Connected && _client.IMConnectionState.NewState == ConnectionState.Disconnected)
                        {
                            // Disconnect sets NewState to Disconnected once more, which moves
                            // Disconnected into OldState so this branch does not repeat on the
                            // next pass.
                            Disconnect();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"{methodName} error while getting Teams presence", ex);
                }
                finally
                {
                    await Task.Delay(_interval);
                }
            }
        }

        /// <summary>
        /// Removes the presence handler and marks the client Disconnected. The previous state moves
        /// into OldState, which the loop's reconnect logging relies on.
        /// </summary>
        private void Disconnect()
        {
            _client.OnPresenceChange -= OnPresenceChange;
            _client.IMConnectionState.NewState = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Polls presence through the adapter, creating it first if needed. When no adapter exists
        /// or no presence is returned, the default IMPresence built here is still passed to
        /// UpdatePresenceAsync.
        /// </summary>
        private async Task GetTeamsPresenceFromGraphAPI()
        {
            const string methodName = nameof(GetTeamsPresenceFromGraphAPI);

            var presence = new IMPresence();

            if (_teamsAdapter == null)
            {
                await InitializeTeamsGraphAPI();
            }

            if (_teamsAdapter != null)
            {
                var presenceUser = await _teamsAdapter.GetPresence();
                if (presenceUser != null)
                {
                    presence = ConvertTeamsActivityToPresence(presenceUser.Availability, presenceUser.Activity);
                    _log.Info($"{methodName} " +
                        $"Presence retrieved from Teams Graph API. Availability: {presenceUser.Availability}, Activity: {presenceUser.Activity}, " +
                        $"New Presence: {presence.Presence}, Old Presence: {_currentIMPresence.Presence}");
                }
                else
                {
                    _log.Warn($"{methodName} " +
                    $"Did not get a correct response from Teams Graph API. Setting Presence to offline. Old Presence: {_currentIMPresence.Presence}");
                }
            }
            else
            {
                _log.Warn("Failed to establish connection with Teams Graph API, cannot push correct status. Check if connection with the app can be made and that the Teams client is running");
            }

            await UpdatePresenceAsync(presence);
        }

        /// <summary>
        /// Maps Teams presence to an IMPresence using the activity first. Availability is consulted
        /// only when the activity is Unknown. Example: Away and BeRightBack both give Break with
        /// code 15500, and OutOfOffice gives the same pair plus an activity token. Unmatched cases
        /// set only Unknown and leave Code and ActivityToken unset.
        /// </summary>
        private IMPresence ConvertTeamsActivityToPresence(TeamsAvailability availability, TeamsActivity activity)
        {
            var presence = new IMPresence();
            switch (activity)
            {
                case TeamsActivity.Available:
                    presence.Presence = Client.Interface.Ucc.Presence.Available;
                    presence.Code = 3500;
                    break;
                case TeamsActivity.Away:
                case TeamsActivity.BeRightBack:
                    presence.Presence = Client.Interface.Ucc.Presence.Break;
                    presence.Code = 15500;
                    break;
                case TeamsActivity.OutOfOffice:
                    presence.Presence = Client.Interface.Ucc.Presence.Break;
                    presence.Code = 15500;
                    presence.ActivityToken = "off work";
                    break;
                case TeamsActivity.DoNotDisturb:
                    presence.Presence = Client.Interface.Ucc.Presence.OnLine;
                    presence.Code = 9500;
                    break;
                case TeamsActivity.Presenting:
                    presence.Presence = Client.Interface.Ucc.Presence.Busy;
                    presence.Code = 6500;
                    break;
                case TeamsActivity.Offline:
                case TeamsActivity.PresenceUnknown:
                    presence.Presence = Client.Interface.Ucc.Presence.Offline;
                    presence.Code = 18000;
                    break;
                // Unlike the other cases, the token here is the enum member's name itself.
                case TeamsActivity.PendingOrWorking:
                    presence.Presence = Client.Interface.Ucc.Presence.Offline;
                    presence.Code = 18000;
                    presence.ActivityToken = activity.ToString();
                    break;
                case TeamsActivity.InACall:
                    presence.Presence = Client.Interface.Ucc.Presence.InACall;
                    presence.Code = 6500;
                    presence.ActivityToken = "on-the-phone";
                    break;
                case TeamsActivity.InAMeeting:
                    presence.Presence = Client.Interface.Ucc.Presence.InAMeeting;
                    presence.Code = 6500;
                    presence.ActivityToken = "in-a-meeting";
                    break;
                case TeamsActivity.InAConferenceCall:
                    presence.Presence = Client.Interface.Ucc.Presence.Busy;
                    presence.Code = 6500;
                    presence.ActivityToken = "in-a-conference";
                    break;
                // Here the token is the text of the Unknown member, because it comes from the
                // activity and not from the availability.
                case TeamsActivity.Unknown:
                    switch (availability)
                    {
                        case TeamsAvailability.Available:
                        case TeamsAvailability.AvailableIdle:
                            presence.Presence = Client.Interface.Ucc.Presence.Available;
                            presence.Code = 3500;
                            presence.ActivityToken = activity.ToString();
                            break;
                        case TeamsAvailability.Busy:
                        case TeamsAvailability.BusyIdle:
                            presence.Presence = Client.Interface.Ucc.Presence.Busy;
                            presence.Code = 6500;
                            presence.ActivityToken = activity.ToString();
                            break;
                        case TeamsAvailability.DoNotDisturb:
                            presence.Presence = Client.Interface.Ucc.Presence.Offline;
                            presence.Code = 9500;
                            presence.ActivityToken = activity.ToString();
                            break;
                        default:
                            presence.Presence = Client.Interface.Ucc.Presence.Unknown;
                            break;
                    }
                    break;
                default:
                    presence.Presence = Client.Interface.Ucc.Presence.Unknown;
                    break;
            }
            return presence;
        }

        /// <summary>
        /// Event handler for pushes from the local client. Since it is async void, the catch keeps
        /// exceptions from escaping to the event's caller.
        /// </summary>
        private async void OnPresenceChange(object sender, PresenceChangeEventArgs args)
        {
            try
            {
                _log.Info($"{nameof(OnPresenceChange)} {args.IMPresence.Presence}");
                await UpdatePresenceAsync(args.IMPresence);
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(OnPresenceChange)} error", ex);
            }
        }

        /// <summary>
        /// Finds the manager whose name matches the configured selection, ignoring case. It returns
        /// null when the setting is blank or no registered manager has that name.
        /// </summary>
        private IUccManager GetSelectedUccManager()
        {
            string selectedUccName = _configurationService.PreferedModule.Value(_uccSelection).Value;

            if (!string.IsNullOrWhiteSpace(selectedUccName))
            {
                // FirstOrDefault picks the first match if two managers share a name that differs
                // only in case.
                return _solsarenClientApi.UccManagers.FirstOrDefault(x => x.Name.Equals(selectedUccName, StringComparison.OrdinalIgnoreCase));
            }

            return null;
        }

        /// <summary>
        /// The message goes out on every call, even with no UCC, no login or no change, so message
        /// listeners see each poll. The agent update is sent only when the Presence value differs
        /// from the last one sent. For example, a move from Away to OutOfOffice keeps Break and
        /// sends no update, even though the token changes.
        /// </summary>
        private async Task UpdatePresenceAsync(IMPresence imPresence)
        {
            WeakReferenceMessenger.Default.Send(new UserPresenceMessage(this, imPresence.Presence, imPresence.Code, imPresence.ActivityToken));

            // The manager is resolved again on every call, so a change of the selected UCC takes
            // effect on the next update.
            _uccManager = GetSelectedUccManager();

            if ((_uccManager != null) && IsLoggedOn)
            {
                if (imPresence.Presence != _currentIMPresence.Presence)
                {
                    _log.Info($"{nameof(UpdatePresenceAsync)} UCC: {_uccManager.Name}, Old: {_currentIMPresence.Presence}, New: {imPresence.Presence}");

                    var agentPresence = new AgentPresence()
                    {
                        AudioEnabled = true,
                        DisplayName = string.Empty,
                        Presence = (long)imPresence.Code,
                        TextEnabled = false,
                        VideoEnabled = false,
                        ActivityToken = imPresence.ActivityToken
                    };

                    await _uccManager.UpdateAgentPresenceAsync(AgentSipAddress, agentPresence);

                    // Recorded only after the update call returns. If the call throws, the stored
                    // value stays old and the next poll tries again.
                    _currentIMPresence.Presence = imPresence.Presence;
                }
            }
        }

        /// <summary>
        /// Start path used when Init finds no selected UCC. If the user is not logged on at that
        /// moment, nothing is started from here.
        /// </summary>
        private async Task InitializeTeamsPresence()
        {
            if (IsLoggedOn)
            {
                if (!_presenceRetrievalStarted)
                {
                    _log.Info($"{nameof(InitializeTeamsPresence)} initializing without checking the AttendantService because there's no selected UCC. Starting presence retrieval for Snapper only.");
                    await GetTeamsPresence();
                }
            }
        }

        /// <summary>
        /// Only state changes raised by an attendant service count, and only the Started state
        /// starts the loop, and only once.
        /// </summary>
        private async void OnStateChanged(object sender, StateChangedEventArgs args)
        {
            if (sender is IAttendantService _)
            {
                if (args.NewState == State.Started && !_presenceRetrievalStarted)
                {
                    _log.Info($"{nameof(OnStateChanged)} AttendantService started after init or UCC discovery. Starting presence retrieval.");
                    await GetTeamsPresence();
                }
            }
        }

        /// <summary>
        /// Handles the notice Init raises when the attendant service was already started.
        /// </summary>
        private async void OnPluginStateChanged(object sender, StateChangedEventArgs args)
        {
            if (!_presenceRetrievalStarted)
            {
                _log.Info($"{nameof(OnPluginStateChanged)} AttendantService already started during init. Starting presence retrieval.");
                await GetTeamsPresence();
            }
        }

        /// <summary>
        /// Stops looking for managers once the loop runs. Until then, each newly added manager
        /// triggers a fresh lookup of the configured selection, which may not be the manager just
        /// added.
        /// </summary>
        private async void OnUccManagerAdded(object sender, UccManagerEventArgs args)
        {
            if (_presenceRetrievalStarted)
            {
                return;
            }

            _log.Debug($"{nameof(OnUccManagerAdded)} {args.UccManager.Name}");
            _uccManager = GetSelectedUccManager();
            if (_uccManager == null)
            {
                _log.Warn($"{nameof(OnUccManagerAdded)} Still no selected UCC found");
                return;
            }
            // Subscribes so that a later start of the attendant service can still begin retrieval.
            _uccManager.StateChanged += OnStateChanged;
            if (_uccManager.AttendantServiceState == State.Started)
            {
                if (!_presenceRetrievalStarted)
                {
                    _log.Info($"{nameof(OnUccManagerAdded)} AttendantService already started during UCC discovery. Starting presence retrieval.");
                    await GetTeamsPresence();
                }
            }
        }

        /// <summary>
        /// Drops the handler and the reference only when the removed manager is the current one,
        /// matched by name and ignoring case. A running loop continues, and UpdatePresenceAsync
        /// looks up the selected manager again on each call.
        /// </summary>
        private void OnUccManagerRemoved(object sender, UccManagerEventArgs args)
        {
            if (_uccManager != null && _uccManager.Name.Equals(args.UccManager.Name, StringComparison.OrdinalIgnoreCase))
            {
                _log.Debug($"{nameof(OnUccManagerRemoved)} {args.UccManager.Name}");
                _uccManager.StateChanged -= OnStateChanged;
                _uccManager = null;
            }
        }

        #endregion ISolsarenClientPlugin implementation
    }

    /// <summary>
    /// Tracks the local client's connection as a current and a previous state. Each assignment to
    /// NewState first moves the existing value into OldState, so assigning the same value twice
    /// makes both states equal.
    /// </summary>
    internal class IMConnectionState
    {
        private ConnectionState _newState;

        internal IMConnectionState()
        {
            OldState = ConnectionState.NotConnected;
            NewState = ConnectionState.NotConnected;
        }

        internal ConnectionState OldState { get; private set; }
        internal ConnectionState NewState
        {
            get { return _newState; }
            set
            {
                OldState = _newState;
                _newState = value;
            }
        }
    }
}
