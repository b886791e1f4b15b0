/*
 * Backs the settings page for one UCC connection. Its settings live as SettingItemViewModel
 * entries in a dictionary keyed by string constants; they are loaded from a ConfigurableGroup,
 * checked through IDataErrorInfo, and written back on Save or restored on Cancel. In simple mode
 * the four service URLs are built from UccHost and IsSecure; in advanced mode each URL is entered
 * and validated on its own. Per-setting get and set delegates link the username and password
 * entries to the dashboard and attendant IdentityModel objects, and trim, validate or forward
 * values as they change. After InitializeTask supplies an IUccManager, the class reacts to its
 * events on background tasks to register, query state, discover and reconnect, and reports
 * failures as header notifications through WeakReferenceMessenger.
 */
namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Messaging;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Solsaren.Jalvatra.Client.GUI.Components.Enum;
    using Solsaren.Jalvatra.Configuration;
    using Solsaren.Jalvatra.Generic;
    using Solsaren.Jalvatra.Client.Interface;
    using Solsaren.Jalvatra.Client.Interface.Authentication;
    using Solsaren.Jalvatra.Client.Interface.Ucc;
    using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
    using Solsaren.Jalvatra.Client.Generic;
    using Solsaren.Jalvatra.Snapper.Configuration;
    using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
    using Solsaren.Jalvatra.Snapper.Enum;
    using Solsaren.Jalvatra.Snapper.Interface;
    using Solsaren.Jalvatra.Snapper.Messages;
    using Solsaren.Jalvatra.Snapper.Resources.Properties;
    using Solsaren.Jalvatra.Client.GUI.Components;

    /// <summary>
    /// Acts as both a settings page (ISettingPage) and an IUccSetting. It exposes per-field error
    /// text to the view through IDataErrorInfo, backed by _validationErrors.
    /// </summary>
    public class UccSettingsItemViewModel : ObservableRecipient, IDataErrorInfo, ISettingPage, IUccSetting
    {
        private static readonly Logger _log = new Logger(typeof(UccSettingsItemViewModel).Name);

        /// <summary>
        /// These are the keys of SettingInformation. Save and the validators use the same strings.
        /// The validators also store their errors under them, so the IDataErrorInfo indexer finds a
        /// message by setting key. OnHubConnectionTimedOut compares the hub event's Name against
        /// ATTENDANTHUB and DASHBOARDHUB.
        /// </summary>
        private const string NAME = "Name";
        private const string DASHBOARDHUB = "DashboardHub";
        private const string DASHBOARDHUBUSERNAME = "DashboardHub_Username";
        private const string DASHBOARDHUBPASSWORD = "DashboardHub_Password";
        private const string ATTENDANTHUB = "AttendantHub";
        private const string ATTENDANTHUBUSERNAME = "AttendantHub_Username";
        private const string ATTENDANTHUBPASSWORD = "AttendantHub_Password";
        private const string REMOTEPRESENCEHUB = "RemotePresenceHub";
        private const string CALLPROPERTYSERVICE = "CallPropertyService";
        private const string DCISKILL = "DCISkill";

        /// <summary>
        /// These keys hold the boolean settings. ISADVANCED chooses between host-based and per-URL
        /// validation and turns off URL building in SetConnectionHubs. ISAUTODISCOVER controls
        /// whether StartDiscoverTask does anything.
        /// </summary>
        private const string ISADVANCED = "IsAdvanced";
        private const string ISAUTODISCOVER = "IsAutodiscover";
        private const string ISREMOTEPRESENCE = "IsRemotePresence";
        private const string ISUPDATEAGENTPRESENCE = "IsUpdateAgentPresence";

        /// <summary>
        /// The service used for Register, GetCallOnBehalfEndpoints and Discover. Every call passes
        /// it the current UccManager.
        /// </summary>
        private IUccService _uccService = null;

        /// <summary>
        /// While true, SetConnectionHubs does nothing. RetreiveDataFromConfig sets this so that
        /// assigning IsSecure and UccHost from the loaded URL does not overwrite the loaded hub
        /// URLs before parsing has finished.
        /// </summary>
        private bool _ignoreConnectionHub = false;
        private string _uccDisplayName;
        private string _uccHost;
        private bool _isSecure;
        /// <summary>
        /// These flags are false until each password's set delegate runs for the first time. That
        /// first call is handled differently: the value is accepted as given, without encryption.
        /// Cancel resets both flags so that values reloaded after a rollback get the same
        /// treatment.
        /// </summary>
        private bool _dashboardHub_Password_Init;
        private bool _attendantHub_Password_Init;
        private bool _isAutoDiscovered;

        /// <summary>
        /// Maps a setting key, or the property name "UccHost", to its first error message. A
        /// non-empty dictionary makes Error non-null, and Save then refuses to persist.
        /// </summary>
        private readonly Dictionary<string, string> _validationErrors = new Dictionary<string, string>();

        /// <summary>
        /// Builds the setting items, installs their delegates, loads values from config, then
        /// applies the client-type restrictions. Because SelectedClientType is assigned after
        /// loading, the restrictions override whatever was loaded.
        /// </summary>
        public UccSettingsItemViewModel(ConfigurableGroup config, IUccService uccService, bool clearErrors = false, ClientType selectedClientType = ClientType.SignalR)
        {
            _log.Debug("ctor");

            this._uccService = uccService;

            // Each identity model gets a new Guid and its own HubAuthenticationProvider. The
            // username and password delegates read from and write to the dashboard and attendant
            // models.
            this.DashboardIdentityModel = new IdentityModel(Guid.NewGuid(), new HubAuthenticationProvider());
            this.AttendantIdentityModel = new IdentityModel(Guid.NewGuid(), new HubAuthenticationProvider());
            this.RemotePresenceIdentityModel = new IdentityModel(Guid.NewGuid(), new HubAuthenticationProvider());

            // Every item starts hidden. Only the client-type block below changes visibility, and
            // it only sets entries to hidden.
            this.SettingInformation = new Dictionary<string, SettingItemViewModel>
            {
                { NAME,                     new SettingItemViewModel(typeof(string), isVisible: false) },
                { DASHBOARDHUB,             new SettingItemViewModel(typeof(string), isVisible: false) },
                { DASHBOARDHUBUSERNAME,     new SettingItemViewModel(typeof(string), isVisible: false) },
                { DASHBOARDHUBPASSWORD,     new SettingItemViewModel(typeof(string), isVisible: false) },
                { ATTENDANTHUB,             new SettingItemViewModel(typeof(string), isVisible: false) },
                { ATTENDANTHUBUSERNAME,     new SettingItemViewModel(typeof(string), isVisible: false) },
                { ATTENDANTHUBPASSWORD,     new SettingItemViewModel(typeof(string), isVisible: false) },
                { REMOTEPRESENCEHUB,        new SettingItemViewModel(typeof(string), isVisible: false) },
                { CALLPROPERTYSERVICE,      new SettingItemViewModel(typeof(string), isVisible: false) },
                { DCISKILL,                 new SettingItemViewModel(typeof(string), isVisible: false) },

                { ISADVANCED,               new SettingItemViewModel(typeof(bool), isVisible: false) },
                { ISAUTODISCOVER,           new SettingItemViewModel(typeof(bool), isVisible: false) },
                { ISREMOTEPRESENCE,         new SettingItemViewModel(typeof(bool), isVisible: false) },
                { ISUPDATEAGENTPRESENCE,    new SettingItemViewModel(typeof(bool), isVisible: false) },
            };

            // The delegates are installed before values are read from the configuration. As a
            // result, the NAME delegate's validation and the password first-set handling are
            // already in place when loading begins.
            SetupModelDelegates();

            RetreiveDataFromConfig(config);

            this.SelectedClientType = selectedClientType;
            // For any client type other than SignalR, the agent presence update is forced off and
            // the remote presence options and hub URL are hidden.
            if (this.SelectedClientType != ClientType.SignalR)
            {
                this.SettingInformation[UccSettingsItemViewModel.ISUPDATEAGENTPRESENCE].Value = false;
                this.SettingInformation[UccSettingsItemViewModel.ISREMOTEPRESENCE].IsVisible = false;
                this.SettingInformation[UccSettingsItemViewModel.ISUPDATEAGENTPRESENCE].IsVisible = false;

                this.SettingInformation[UccSettingsItemViewModel.REMOTEPRESENCEHUB].IsVisible = false;
            }

            // Loading a value through the NAME delegate can record an "empty name" error. Passing
            // clearErrors discards any such errors left over from construction.
            if (clearErrors)
            {
                _validationErrors.Clear();
            }
        }

        /// <summary>
        /// Gets the ucc manager.
        /// </summary>
        /// <value>
        /// The ucc manager.
        /// </value>
        public IUccManager UccManager { get; private set; }

        /// <summary>
        /// Gets the ucc setting information.
        /// </summary>
        /// <value>
        /// The ucc setting information.
        /// </value>
        public Dictionary<string, SettingItemViewModel> SettingInformation { get; }

        /// <summary>
        /// Gets the configuration group.
        /// </summary>
        /// <value>
        /// The configuration group.
        /// </value>
        public ConfigurableGroup Config { get; private set; } = null;

        /// <summary>
        /// Gets the cancellationtokensource which is used to cancel a Discover task.
        /// </summary>
        /// <value>
        /// The cancellationtokensource used for canceling a Discover task.
        /// </value>
        public CancellationTokenSource DiscoverTokenSource { get; private set; } = null;

        public ClientType SelectedClientType { get; set; }

        /// <summary>
        /// Reads the NAME setting converted to string. It reflects edits immediately, before Save
        /// is called.
        /// </summary>
        public string UccName => this.SettingInformation[NAME].GetConvertedValue<string>();

        /// <summary>
        /// The NAME set delegate clears this when the name actually changes.
        /// OnUccDisplayNameChangedEvent fills it from the manager.
        /// </summary>
        public string UccDisplayName
        {
            get
            {
                return this._uccDisplayName;
            }

            set
            {
                this._uccDisplayName = value;
                OnPropertyChanged("UccDisplayName");
            }
        }

        /// <summary>
        /// The setter strips trailing '/' characters and then rebuilds the hub URLs. For example,
        /// "srv.local/AD/" is stored as "srv.local/AD". The value must not be null, because TrimEnd
        /// is called on it directly.
        /// </summary>
        public string UccHost
        {
            get
            {
                return this._uccHost;
            }

            set
            {
                this._uccHost = value.TrimEnd('/');
                this.SetConnectionHubs();
                OnPropertyChanged("UccHost");
            }
        }

        public bool IsSecure
        {
            get
            {
                return this._isSecure;
            }

            set
            {
                this._isSecure = value;
                this.SetConnectionHubs();
                OnPropertyChanged("IsSecure");
            }
        }

        public bool IsAutoDiscovered
        {
            get
            {
                return this._isAutoDiscovered;
            }

            set
            {
                this._isAutoDiscovered = value;
                OnPropertyChanged("IsAutoDiscovered");
            }
        }

        public IdentityModel DashboardIdentityModel { get; private set; }

        public IdentityModel AttendantIdentityModel { get; private set; }

        public IdentityModel RemotePresenceIdentityModel { get; private set; }

        #region IDataErrorInfo
        /// <summary>
        /// Returns a fixed text whenever any validation error exists, and null otherwise. Save uses
        /// this result to decide whether to persist.
        /// </summary>
        public string Error => this._validationErrors.Count > 0 ? "Errors found." : null;

        /// <summary>
        /// Returns the message stored for a setting key or for "UccHost", or null when that field
        /// has no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return this._validationErrors.ContainsKey(columnName) ? this._validationErrors[columnName] : null;
            }
        }
        #endregion

        /// <summary>
        /// Initializes the task.
        /// </summary>
        /// <param name="uccManager">The ucc manager.</param>
        /// <param name="token">The token.</param>
        /// <exception cref="System.ArgumentNullException">uccManager - uccManager cannot be null.</exception>
        public void InitializeTask(IUccManager uccManager, CancellationToken token)
        {
            // The manager is stored and its state, timeout and display-name events are subscribed
            // before the background task starts. This means state changes raised during InitAsync
            // or ConnectAsync already reach the handlers. There is no unsubscribe, so calling this
            // twice adds the handlers twice.
            this.UccManager = uccManager ?? throw new ArgumentNullException(nameof(uccManager));
            this.UccManager.StateChanged += OnUccManagerStateChanged;
            this.UccManager.HubConnectionTimedOutEvent += OnHubConnectionTimedOut;
            this.UccManager.UccDisplayNameChangedEvent += OnUccDisplayNameChangedEvent;

            // The work runs on a thread-pool task that nobody awaits. The token passed to Task.Run
            // only prevents a run that has not started yet; StartAsync also receives it. Register
            // and UccState run first, but only if the manager already reports CanRegister for the
            // matching service.
            _ = Task.Run(async () =>
            {
                if (UccManager.AttendantServiceState == State.CanRegister)
                {
                    await Register();
                }

                if (UccManager.DashboardServiceState == State.CanRegister)
                {
                    await UccState();
                }

                // The DCI skill is pushed before InitAsync. After that, InitAsync, ConnectAsync
                // and StartAsync run in sequence, so a failure in any step skips the steps after
                // it.
                try
                {
                    UccManager.SetDCISkill(SettingInformation[DCISKILL].GetConvertedValue<string>());
                    await UccManager.InitAsync();
                    await UccManager.ConnectAsync();

                    await UccManager.StartAsync(token);
                }
                catch (Exception e)
                {
                    // The exception is not rethrown. It is logged and shown as an error
                    // notification that names the manager, and the task ends normally.
                    _log.Error("InitializeTask", e);
                    var notification = new HeaderNotificationMessage(NotificationType.Error,
                        Resources.Service_InitializeUCCFailed + " " + UccManager.Name);

                    WeakReferenceMessenger.Default.Send(notification);
                }
            }, token);
        }

        /// <summary>
        /// Save the Ucc Settings
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            try
            {
                // Validate rebuilds the error dictionary from scratch. Any entry, including one
                // added by SetUccAlreadyExistsException, makes Error non-null and stops the save
                // before any value is written.
                this.Validate();

                if (!string.IsNullOrEmpty(this.Error))
                {
                    return false;
                }

                // save the values;
                this.Save(UccSettingsItemViewModel.NAME);
                this.Save(UccSettingsItemViewModel.DASHBOARDHUB);
                this.Save(UccSettingsItemViewModel.DASHBOARDHUBUSERNAME);
                // The password keys are saved with the identity model's stored password from
                // GetPasswordOrBullets without bullets. After an edit, that stored value is the
                // encrypted text. An empty or whitespace password is passed as an empty string.
                this.Save(UccSettingsItemViewModel.DASHBOARDHUBPASSWORD, true, this.GetPasswordOrBullets(HubType.Dashboard));
                this.Save(UccSettingsItemViewModel.ATTENDANTHUB);
                this.Save(UccSettingsItemViewModel.ATTENDANTHUBUSERNAME);
                this.Save(UccSettingsItemViewModel.ATTENDANTHUBPASSWORD, true, this.GetPasswordOrBullets(HubType.Attendant));
                this.Save(UccSettingsItemViewModel.REMOTEPRESENCEHUB);
                this.Save(UccSettingsItemViewModel.CALLPROPERTYSERVICE);
                this.Save(UccSettingsItemViewModel.DCISKILL);

                this.Save(UccSettingsItemViewModel.ISADVANCED);
                this.Save(UccSettingsItemViewModel.ISAUTODISCOVER);
                this.Save(UccSettingsItemViewModel.ISREMOTEPRESENCE);
                this.Save(UccSettingsItemViewModel.ISUPDATEAGENTPRESENCE);

                // Discovery is restarted after every successful save. It does nothing unless a
                // manager exists and autodiscover is enabled.
                this.StartDiscoverTask();

                return true;
            }
            catch (Exception e)
            {
                _log.Error("Error with saving.", e);
                return false;
            }
        }

        /// <summary>
        /// Cancels this instance, it rollsback the configurationsettings
        /// </summary>
        public void Cancel()
        {
            // The rollback happens first so that the reload reads the restored values. The
            // password flags are reset so that the reloaded passwords are taken as stored, without
            // being encrypted again.
            this.Config.Rollback();
            this._dashboardHub_Password_Init = false;
            this._attendantHub_Password_Init = false;
            this.RetreiveDataFromConfig(this.Config);
        }

        /// <summary>
        /// Starts the discover task.
        /// </summary>
        public void StartDiscoverTask()
        {
            // Nothing happens before InitializeTask has set a manager, or while autodiscover is
            // off.
            if (this.UccManager == null || !SettingInformation[UccSettingsItemViewModel.ISAUTODISCOVER].GetConvertedValue<bool>())
            {
                return;
            }

            // A previous source is cancelled and disposed only if it exists and has not been
            // cancelled already. A source that was cancelled earlier is replaced without being
            // disposed.
            if (this.DiscoverTokenSource != null && !this.DiscoverTokenSource.IsCancellationRequested)
            {
                this.DiscoverTokenSource.Cancel();
                this.DiscoverTokenSource.Dispose();
            }

            // The new source's token is handed only to Task.Run, so cancelling it prevents a run
            // that has not started yet. A running wait or Discover call does not check it.
            this.DiscoverTokenSource = new CancellationTokenSource();

            try
            {
                _ = Task.Run(async () =>
                {
                    var retryCount = 0;
                    // The task polls once per second, for at most five delays, waiting for the
                    // attendant service to reach CanRegister. If the state is CanRegister on the
                    // first check, retryCount stays 0 and Discover runs at once.
                    while (retryCount < 5 && this.UccManager.AttendantServiceState != State.CanRegister)
                    {
                        retryCount++;
                        await Task.Delay(1000);
                    }

                    // Reaching five means all five delays were used. A warning with the current
                    // state is logged and Discover is skipped, even if the state changed during
                    // the last delay.
                    if (retryCount == 5)
                    {
                        _log.Warn($"Could not start discover for UCC: {this.UccManager.Name}, Because AttendantService is not started! State: {this.UccManager.AttendantServiceState}");
                        return;
                    }

                    // Discover is given the manager as it is at this moment. Its exceptions are
                    // not observed, because the task is not awaited.
                    await this._uccService.Discover(this.UccManager);
                }, this.DiscoverTokenSource.Token);
            }
            catch { }
        }

        /// <summary>
        /// Marks the name field as a duplicate. Because AddValidationErrors keeps only the first
        /// message per key, an existing "empty name" error would take precedence.
        /// </summary>
        internal void SetUccAlreadyExistsException()
        {
            // Stored under the NAME key, so a change of the name clears it.
            this.AddValidationErrors(UccSettingsItemViewModel.NAME, "An UCC with the same name already exists");
            _ = this.SettingInformation[UccSettingsItemViewModel.NAME];
            OnPropertyChanged(nameof(SettingItemViewModel.Value));
            // "Item[]" tells WPF bindings that the indexer changed, so the new name error is
            // displayed.
            OnPropertyChanged("Item[]");
        }

        /// <summary>
        /// Loads every setting through ConfigurationModuleHelper and replaces a null hub URL with
        /// an empty string, so the URL regexes never receive null. It then derives IsSecure and
        /// UccHost from the attendant URL. Finally it rebuilds the hub URLs from those values,
        /// unless advanced mode is on.
        /// </summary>
        private void RetreiveDataFromConfig(ConfigurableGroup config)
        {
            this.Config = config;
            ConfigurationModuleHelper.LoadSettingsFromConfig(this);

            var uccNameSetting = this.SettingInformation[UccSettingsItemViewModel.NAME];
            _ = uccNameSetting.Value ?? string.Empty;

            // The four URL settings must hold strings, not null. The validators pass these values
            // straight to Regex.Match, which throws on null.
            var attendantHubSetting = this.SettingInformation[UccSettingsItemViewModel.ATTENDANTHUB];
            if (attendantHubSetting.GetConvertedValue<string>() == null)
            {
                attendantHubSetting.Value = string.Empty;
            }

            var dashboardHubSetting = this.SettingInformation[UccSettingsItemViewModel.DASHBOARDHUB];
            if (dashboardHubSetting.GetConvertedValue<string>() == null)
            {
                dashboardHubSetting.Value = string.Empty;
            }

            var remotePresenceHubSetting = this.SettingInformation[UccSettingsItemViewModel.REMOTEPRESENCEHUB];
            if (remotePresenceHubSetting.GetConvertedValue<string>() == null)
            {
                remotePresenceHubSetting.Value = string.Empty;
            }

            var callPropertyServiceSetting = this.SettingInformation[UccSettingsItemViewModel.CALLPROPERTYSERVICE];
            if (callPropertyServiceSetting.GetConvertedValue<string>() == null)
            {
                callPropertyServiceSetting.Value = string.Empty;
            }

            // With the flag set, the IsSecure and UccHost setters below do not overwrite the
            // loaded URLs. The early return clears the flag again, so it is never left on.
            this._ignoreConnectionHub = true;
            // When there is no attendant URL, IsSecure becomes false and UccHost keeps whatever
            // value it had before.
            if (string.IsNullOrEmpty(attendantHubSetting.GetConvertedValue<string>()))
            {
                this.IsSecure = false;
                this._ignoreConnectionHub = false;
                return;
            }

            this.IsSecure = attendantHubSetting.GetConvertedValue<string>().Contains("https://");

            try
            {
                var attendantUrl = new Uri(attendantHubSetting.GetConvertedValue<string>());
                var pathAbsolute = attendantUrl.AbsolutePath.Remove(attendantUrl.AbsolutePath.Length - attendantUrl.Segments.Last().Length);
                this.UccHost = string.Concat(attendantUrl.Authority, pathAbsolute);
            }
            catch { }
            // Now that UccHost and IsSecure are final, all four hub URLs are regenerated from them
            // in simple mode. This replaces the loaded remote presence and call property URLs with
            // the standard paths.
            this._ignoreConnectionHub = false;
            this.SetConnectionHubs();
        }

        /// <summary>
        /// Each delegate runs when its item's value is set and does its own storing through
        /// SetValue. Each key is checked before use, so a key that is missing from
        /// SettingInformation simply gets no delegate.
        /// </summary>
        private void SetupModelDelegates()
        {
            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.NAME))
            {
                var uccNameSetting = this.SettingInformation[UccSettingsItemViewModel.NAME];
                uccNameSetting.SetValueDelegate = (value) =>
                {
                    // The comparison ignores case. Renaming "ucc1" to "UCC1" keeps the display
                    // name, while renaming it to "ucc2" clears it until the manager reports a new
                    // one.
                    if (!string.Equals(uccNameSetting.GetConvertedValue<string>(), value?.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        this.UccDisplayName = null;
                    }

                    uccNameSetting.SetValue(value);
                    // Validation runs on every name change. Removing NAME first means a
                    // duplicate-name error disappears as soon as the name is edited.
                    this.ValidateUccName();
                };
            }

            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.DASHBOARDHUB))
            {
                var dashboardHubSetting = this.SettingInformation[UccSettingsItemViewModel.DASHBOARDHUB];
                dashboardHubSetting.SetValueDelegate = (value) =>
                {
                    dashboardHubSetting.SetValue(value?.ToString().TrimEnd('/'));
                };
            }

            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.DASHBOARDHUBUSERNAME))
            {
                var dashboardHub_UsernameSetting = this.SettingInformation[UccSettingsItemViewModel.DASHBOARDHUBUSERNAME];
                // The displayed username comes from the identity model, not the item's own value.
                // A null username shows as an empty string.
                dashboardHub_UsernameSetting.GetValueDelegate = () =>
                {
                    return this.DashboardIdentityModel.Username ?? string.Empty;
                };
                dashboardHub_UsernameSetting.SetValueDelegate = (value) =>
                {
                    var usernameString = value?.ToString();
                    this.DashboardIdentityModel.Username = usernameString;
                    dashboardHub_UsernameSetting.SetValue(usernameString);
                };
            }

            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.DASHBOARDHUBPASSWORD))
            {
                var dashboardHub_PasswordSetting = this.SettingInformation[UccSettingsItemViewModel.DASHBOARDHUBPASSWORD];
                // The view never receives the real password. It gets 20 bullets when a password is
                // stored and an empty string otherwise.
                dashboardHub_PasswordSetting.GetValueDelegate = () =>
                {
                    return this.GetPasswordOrBullets(HubType.Dashboard, true);
                };
                dashboardHub_PasswordSetting.SetValueDelegate = (value) =>
                {
                    var passwordString = value?.ToString();

                    // On the first call, an empty value or one equal to the stored password only
                    // marks the flag. Nothing is stored, and the item value stays as it was.
                    if (!_dashboardHub_Password_Init)
                    {
                        if (string.IsNullOrEmpty(passwordString) || (!string.IsNullOrEmpty(passwordString) && passwordString == DashboardIdentityModel.Password))
                        {
                            _dashboardHub_Password_Init = true;
                            return;
                        }
                    }

                    // After the first call, a non-empty value is encrypted before it reaches the
                    // identity model, while an empty value clears the password. On a first call
                    // with a new value, the value is stored as given. For example, an encrypted
                    // password loaded from config would not be encrypted again.
                    if (_dashboardHub_Password_Init)
                    {
                        this.DashboardIdentityModel.Password = !string.IsNullOrEmpty(passwordString) ? Encryption.Encrypt(passwordString) : passwordString;
                    }
                    else
                    {
                        this.DashboardIdentityModel.Password = passwordString;
                        this._dashboardHub_Password_Init = true;
                    }

                    // The item itself keeps the plain value that was set. GetValueDelegate still
                    // shows bullets, and Save writes the identity model's value instead.
                    dashboardHub_PasswordSetting.SetValue(passwordString);
                };
            }

            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.ATTENDANTHUB))
            {
                var attendantHubSetting = this.SettingInformation[UccSettingsItemViewModel.ATTENDANTHUB];
                attendantHubSetting.SetValueDelegate = (value) =>
                {
                    // Trailing slashes are trimmed here as for the dashboard hub.
                    attendantHubSetting.SetValue(value?.ToString().TrimEnd('/'));
                };
            }

            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.ATTENDANTHUBUSERNAME))
            {
                var attendantHub_UsernameSetting = this.SettingInformation[UccSettingsItemViewModel.ATTENDANTHUBUSERNAME];
                attendantHub_UsernameSetting.GetValueDelegate = () =>
                {
                    return this.AttendantIdentityModel.Username ?? string.Empty;
                };
                attendantHub_UsernameSetting.SetValueDelegate = (value) =>
                {
                    var usernameString = value?.ToString();
                    this.AttendantIdentityModel.Username = usernameString;
                    attendantHub_UsernameSetting.SetValue(usernameString);
                };
            }

            // This follows the same first-call and encryption rules as the dashboard password,
            // using _attendantHub_Password_Init and AttendantIdentityModel.
            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.ATTENDANTHUBPASSWORD))
            {
                var attandantHub_PasswordSetting = this.SettingInformation[UccSettingsItemViewModel.ATTENDANTHUBPASSWORD];
                attandantHub_PasswordSetting.GetValueDelegate = () =>
                {
                    return this.GetPasswordOrBullets(HubType.Attendant, true);
                };
                attandantHub_PasswordSetting.SetValueDelegate = (value) =>
                {
                    var passwordString = value?.ToString();

                    if (!_attendantHub_Password_Init)
                    {
                        if (string.IsNullOrEmpty(passwordString) || (!string.IsNullOrEmpty(passwordString) && passwordString == AttendantIdentityModel.Password))
                        {
                            _attendantHub_Password_Init = true;
                            return;
                        }
                    }

                    if (_attendantHub_Password_Init)
                    {
                        this.AttendantIdentityModel.Password = !string.IsNullOrEmpty(passwordString) ? Encryption.Encrypt(passwordString) : passwordString;
                    }
                    else
                    {
                        this.AttendantIdentityModel.Password = passwordString;
                        this._attendantHub_Password_Init = true;
                    }

                    attandantHub_PasswordSetting.SetValue(passwordString);
                };
            }

            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.REMOTEPRESENCEHUB))
            {
                var remotePresenceHubSetting = this.SettingInformation[UccSettingsItemViewModel.REMOTEPRESENCEHUB];
                // Trailing slashes are trimmed here as for the other hub URLs.
                remotePresenceHubSetting.SetValueDelegate = (value) =>
                {
                    remotePresenceHubSetting.SetValue(value?.ToString().TrimEnd('/'));
                };
            }

            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.CALLPROPERTYSERVICE))
            {
                var callPropertyServiceSetting = this.SettingInformation[UccSettingsItemViewModel.CALLPROPERTYSERVICE];
                // Trailing slashes are trimmed here as for the other hub URLs.
                callPropertyServiceSetting.SetValueDelegate = (value) =>
                {
                    callPropertyServiceSetting.SetValue(value?.ToString().TrimEnd('/'));
                };
            }

            if (this.SettingInformation.ContainsKey(UccSettingsItemViewModel.DCISKILL))
            {
                var dciSkillSetting = this.SettingInformation[UccSettingsItemViewModel.DCISKILL];
                dciSkillSetting.SetValueDelegate = (value) =>
                {
                    var stringValue = value?.ToString();

                    // When both the current and the new value are empty, the item stores the text
                    // of the DCISKILL key itself. Otherwise it stores the incoming value
                    // unchanged.
                    if (string.IsNullOrEmpty(this.SettingInformation[UccSettingsItemViewModel.DCISKILL].GetConvertedValue<string>()) && string.IsNullOrEmpty(stringValue))
                    {
                        dciSkillSetting.SetValue(UccSettingsItemViewModel.DCISKILL);
                    }
                    else
                    {
                        dciSkillSetting.SetValue(value);
                    }

                    // The manager, if one is set, always receives the incoming string, even when
                    // it is null or empty and the item stored something else.
                    this.UccManager?.SetDCISkill(stringValue);
                };
            }
        }

        /// <summary>
        /// Rebuilds all errors for a save. The name is always checked. After that, simple mode
        /// checks only UccHost, and advanced mode checks all four service URLs. A null URL value
        /// would throw here, and Save turns that into a false result.
        /// </summary>
        private void Validate()
        {
            _validationErrors.Clear();

            ValidateUccName();

            // In simple mode the URLs come from UccHost, so only UccHost is validated, and its
            // error is stored under "UccHost" rather than under a setting key.
            if (!this.SettingInformation[UccSettingsItemViewModel.ISADVANCED].GetConvertedValue<bool>())
            {
                //  Non advanced settings
                this.ValidateUccHost();
            }
            else
            {
                //  Advanced Settings
                this.ValidateAttendantService();
                this.ValidateDashboardService();
                this.ValidateRemotePresenceService();
                this.ValidateCallPropertyService();
            }

            _ = this.SettingInformation[UccSettingsItemViewModel.NAME];
            _ = this.SettingInformation[UccSettingsItemViewModel.DASHBOARDHUB];
            _ = this.SettingInformation[UccSettingsItemViewModel.ATTENDANTHUB];
            _ = this.SettingInformation[UccSettingsItemViewModel.REMOTEPRESENCEHUB];
            _ = this.SettingInformation[UccSettingsItemViewModel.CALLPROPERTYSERVICE];

            // These change notifications are raised on this view model for the names "Value" and
            // "UccHost", then for the indexer, so the bound fields re-query their error text.
            OnPropertyChanged(nameof(SettingItemViewModel.Value));
            OnPropertyChanged("UccHost");
            OnPropertyChanged(nameof(SettingItemViewModel.Value));
            OnPropertyChanged(nameof(SettingItemViewModel.Value));
            OnPropertyChanged(nameof(SettingItemViewModel.Value));
            OnPropertyChanged(nameof(SettingItemViewModel.Value));
            // The view's error texts read the indexer.
            OnPropertyChanged("Item[]");
        }

        /// <summary>
        /// Removes any earlier NAME error, including the duplicate-name one. It returns true for
        /// any name that is not null, empty or whitespace; otherwise it records the empty-name
        /// error.
        /// </summary>
        private bool ValidateUccName()
        {
            if (this._validationErrors.ContainsKey(UccSettingsItemViewModel.NAME))
            {
                this._validationErrors.Remove(UccSettingsItemViewModel.NAME);
            }

            var nameValue = this.SettingInformation[UccSettingsItemViewModel.NAME].GetConvertedValue<string>();
            if (!string.IsNullOrWhiteSpace(nameValue))
            {
                return true;
            }

            this.AddValidationErrors(UccSettingsItemViewModel.NAME, "An empty UCC name is not allowed.");
            return false;
        }

        /// <summary>
        /// Removes the earlier "UccHost" error, then rejects an empty host or one that does not
        /// match the host pattern.
        /// </summary>
        private bool ValidateUccHost()
        {
            if (this._validationErrors.ContainsKey("UccHost"))
            {
                this._validationErrors.Remove("UccHost");
            }

            if (string.IsNullOrEmpty(this.UccHost))
            {
                this.AddValidationErrors("UccHost", "An Empty UCC host is not allowed.");
                return false;
            }

            if (new Regex(@"(?=^.{1,254}$)(^(?:(?!\d+\.)[a-zA-Z0-9_\-]{1,63}\.?)+(?:[a-zA-Z]{2,})(|\:[0-9]{1,})([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)$)", RegexOptions.IgnoreCase).Match(this.UccHost).Success)
            {
                return true;
            }

            this.AddValidationErrors("UccHost", "UCC Host is not a valid FQDN or PQDN for example: comp.contoso.com(/AD)");
            return false;
        }

        /// <summary>
        /// Removes the earlier error for the attendant URL, then matches it against the URL pattern
        /// below.
        /// </summary>
        private bool ValidateAttendantService()
        {
            if (this._validationErrors.ContainsKey(UccSettingsItemViewModel.ATTENDANTHUB))
            {
                this._validationErrors.Remove(UccSettingsItemViewModel.ATTENDANTHUB);
            }

            const string urlValidationRegex = @"^(ht|f)tp(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*" + "(:(0-9)*)*(\\/?)" + @"([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)?$";
            if (new Regex(urlValidationRegex, RegexOptions.IgnoreCase).Match(this.SettingInformation[UccSettingsItemViewModel.ATTENDANTHUB].GetConvertedValue<string>()).Success)
            {
                return true;
            }

            this.AddValidationErrors(UccSettingsItemViewModel.ATTENDANTHUB, "Attendant service is invalid. sample: http://comp.contoso.com/AttendantService");
            return false;
        }

        /// <summary>
        /// Applies the same URL pattern to the dashboard URL and records its error under
        /// DASHBOARDHUB.
        /// </summary>
        private bool ValidateDashboardService()
        {
            if (this._validationErrors.ContainsKey(UccSettingsItemViewModel.DASHBOARDHUB))
            {
                this._validationErrors.Remove(UccSettingsItemViewModel.DASHBOARDHUB);
            }
            const string urlValidationRegex = @"^(ht|f)tp(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*" + "(:(0-9)*)*(\\/?)" + @"([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)?$";
            if (new Regex(urlValidationRegex, RegexOptions.IgnoreCase).Match(this.SettingInformation[UccSettingsItemViewModel.DASHBOARDHUB].GetConvertedValue<string>()).Success)
            {
                return true;
            }

            this.AddValidationErrors(UccSettingsItemViewModel.DASHBOARDHUB, "Dashboard service is invalid. sample: http://comp.contoso.com/DashboardService");
            return false;
        }
        /// <summary>
        /// Applies the same URL pattern to the remote presence URL. This check runs in advanced
        /// mode even when the entry is hidden for non-SignalR clients.
        /// </summary>
        private bool ValidateRemotePresenceService()
        {
            if (this._validationErrors.ContainsKey(UccSettingsItemViewModel.REMOTEPRESENCEHUB))
            {
                this._validationErrors.Remove(UccSettingsItemViewModel.REMOTEPRESENCEHUB);
            }

            const string urlValidationRegex = @"^(ht|f)tp(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*" + "(:(0-9)*)*(\\/?)" + @"([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)?$";
            if (new Regex(urlValidationRegex, RegexOptions.IgnoreCase).Match(this.SettingInformation[UccSettingsItemViewModel.REMOTEPRESENCEHUB].GetConvertedValue<string>()).Success)
            {
                return true;
            }

            this.AddValidationErrors(UccSettingsItemViewModel.REMOTEPRESENCEHUB, "RemotePresenceHub service is invalid. sample: http://comp.contoso.com/RemotePresenceService");
            return false;
        }

        /// <summary>
        /// Applies the same URL pattern to the call property service URL and records its error
        /// under CALLPROPERTYSERVICE.
        /// </summary>
        private bool ValidateCallPropertyService()
        {
            if (this._validationErrors.ContainsKey(UccSettingsItemViewModel.CALLPROPERTYSERVICE))
            {
                this._validationErrors.Remove(UccSettingsItemViewModel.CALLPROPERTYSERVICE);
            }

            const string urlValidationRegex = @"^(ht|f)tp(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*" + "(:(0-9)*)*(\\/?)" + @"([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)?$";
            if (new Regex(urlValidationRegex, RegexOptions.IgnoreCase).Match(this.SettingInformation[UccSettingsItemViewModel.CALLPROPERTYSERVICE].GetConvertedValue<string>()).Success)
            {
                return true;
            }

            this.AddValidationErrors(UccSettingsItemViewModel.CALLPROPERTYSERVICE, "CallProperty service is invalid. sample: http://comp.contoso.com/CallPropertyService");
            return false;
        }

        /// <summary>
        /// Keeps only the first message for each key, so a second message for the same key is
        /// dropped. An empty or null key is ignored.
        /// </summary>
        private void AddValidationErrors(string key, string value)
        {
            if (!string.IsNullOrEmpty(key) && !this._validationErrors.ContainsKey(key))
            {
                this._validationErrors.Add(key, value);
            }
        }

        /// <summary>
        /// Called when [ucc manager state changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        private async void OnUccManagerStateChanged(object sender, StateChangedEventArgs args)
        {
            // The sender must be an IConnectionService, and the cast happens before the try block.
            // The pattern switch then tells attendant and dashboard senders apart and acts on
            // CanRegister and Forbidden.
            var connectionService = (IConnectionService)sender;
            _log.Info($"{"OnUccManagerStateChanged"} {connectionService.Name} from {args.OldState} to {args.NewState}");
            try
            {
                // When the attendant becomes CanRegister, it registers and then starts discovery,
                // in that order, because discovery also waits for CanRegister. A Forbidden state
                // on either service shows an error with that service's URL.
                switch (sender)
                {
                    case IAttendantService _ when args.NewState == State.CanRegister:
                        await Register();
                        this.StartDiscoverTask();
                        break;

                    case IAttendantService attendantService when args.NewState == State.Forbidden:
                        {
                            var headerNoty =
                                new HeaderNotificationMessage(
                                    NotificationType.Error,
                                    Resources.Service_CannotLoginSecure + " " + attendantService.Url);
                            WeakReferenceMessenger.Default.Send(headerNoty);
                        }
                        break;

                    case IDashboardService _ when args.NewState == State.CanRegister:
                        await UccState();
                        break;

                    case IDashboardService dashboardService when args.NewState == State.Forbidden:
                        {
                            var headerNoty =
                                new HeaderNotificationMessage(
                                    NotificationType.Error,
                                    Resources.Service_CannotLoginSecure + " " + dashboardService.Url);
                            WeakReferenceMessenger.Default.Send(headerNoty);
                        }
                        break;
                }

                // This check runs for any sender. A fall from EnsureAuthorized back to
                // Uninitialized re-runs the full init, connect and start sequence with a token
                // that can never be cancelled.
                if (args.OldState == State.EnsureAuthorized && args.NewState == State.Uninitialized)
                {
                    await UccManager.InitAsync();
                    await UccManager.ConnectAsync();

                    await UccManager.StartAsync(new CancellationToken());
                }
            }
            catch (Exception e)
            {
                _log.Error("OnUccManagerStateChanged", e);
            }
        }

        /// <summary>
        /// Reacts only to timeouts on the dashboard or attendant hub. It maps each timeout state to
        /// a notification, and after recovery it re-registers or re-queries state for the affected
        /// hub.
        /// </summary>
        private async void OnHubConnectionTimedOut(object sender, HubConnectionTimedOutEventArgs args)
        {
            var url = args.Url;
            if (args.Url.Contains("signalr"))
            {
                url = url.Replace("/signalr/", string.Empty);
            }

            // The comparison ignores case. URLs of other hubs, such as remote presence, return
            // without a message.
            if (!UccManager.DashboardServiceUrl.Equals(url, StringComparison.OrdinalIgnoreCase) &&
                !UccManager.AttendantServiceUrl.Equals(url, StringComparison.OrdinalIgnoreCase))
            {
                // Only handle the dashboard and attendant services
                return;
            }

            HeaderNotificationMessage message = null;

            // Only the listed states produce a message. Any other state leaves message null, and
            // nothing is sent.
            switch (args.TimedOutState)
            {
                case HubConnectionTimedOutState.Suspected:
                    message = new HeaderNotificationMessage(NotificationType.Warning,
                        string.Format(Resources.HubConnectionTimedOut_Suspect, url));
                    break;

                case HubConnectionTimedOutState.TimedOut:
                    message = new HeaderNotificationMessage(NotificationType.Information,
                        string.Format(Resources.HubConnectionTimedOut_Detected, url));
                    break;

                case HubConnectionTimedOutState.Cleared:
                case HubConnectionTimedOutState.Recovered:
                    // Recovery waits five seconds before notifying and before re-registering or
                    // re-querying.
                    await Task.Delay(5000);
                    message = new HeaderNotificationMessage(NotificationType.Warning,
                                string.Format(Resources.HubConnectionTimedOut_Reconnected, url));

                    // The hub is identified by the event's Name, compared case-insensitively with
                    // the ATTENDANTHUB and DASHBOARDHUB keys. An attendant recovery repeats the
                    // register-then-discover order used in OnUccManagerStateChanged.
                    if (args.Name.Equals(ATTENDANTHUB, StringComparison.OrdinalIgnoreCase))
                    {
                        await Register();
                        this.StartDiscoverTask();
                    }
                    else if (args.Name.Equals(DASHBOARDHUB, StringComparison.OrdinalIgnoreCase))
                    {
                        await UccState();
                    }

                    break;

                case HubConnectionTimedOutState.Failed:
                    message = new HeaderNotificationMessage(NotificationType.Error,
                        string.Format(Resources.HubConnectionTimedOut_Failed, url));
                    break;
            }

            if (message != null)
            {
                try
                {
                    // Unique is set on every timeout message. Any exception from sending is
                    // swallowed.
                    message.Unique = true;
                    WeakReferenceMessenger.Default.Send(message);
                }
                catch { }
            }
        }

        /// <summary>
        /// Forwards the manager's display name to UccDisplayName, which raises the change
        /// notification for the view.
        /// </summary>
        private void OnUccDisplayNameChangedEvent(object sender, UccDisplayNameEventArgs args)
        {
            this.UccDisplayName = args.UccDisplayName;
        }

        /// <summary>
        /// Fetches the call-on-behalf endpoints only after registration succeeds. Failures are
        /// reported and not rethrown, so callers such as the state handler still go on to start
        /// discovery.
        /// </summary>
        private async Task Register()
        {
            try
            {
                await this._uccService.Register(this.UccManager);
                await this._uccService.GetCallOnBehalfEndpoints(this.UccManager);
            }
            catch (Exception e)
            {
                _log.Error("Register", e);
                var notification = new HeaderNotificationMessage(NotificationType.Error,
                    Resources.Service_RegisterUCCFailed + " " + this.UccManager.Name);

                WeakReferenceMessenger.Default.Send(notification);
            }
        }

        /// <summary>
        /// Asks the manager for the UCC state. A failure produces the same "register failed"
        /// notification as Register and is not rethrown.
        /// </summary>
        private async Task UccState()
        {
            try
            {
                await this.UccManager.UccState();
            }
            catch (Exception e)
            {
                _log.Error("UccState", e);
                var notification = new HeaderNotificationMessage(NotificationType.Error,
                    Resources.Service_RegisterUCCFailed + " " + this.UccManager.Name);

                WeakReferenceMessenger.Default.Send(notification);
            }
        }

        /// <summary>
        /// Derives all four service URLs from the scheme and _uccHost. This is skipped in advanced
        /// mode, so hand-entered URLs are kept, and skipped during a reload.
        /// </summary>
        private void SetConnectionHubs()
        {
            if (this.SettingInformation[UccSettingsItemViewModel.ISADVANCED].GetConvertedValue<bool>() || this._ignoreConnectionHub)
            {
                return;
            }

            var urlScheme = "http://";
            if (this.IsSecure)
            {
                urlScheme = "https://";
            }

            this.SettingInformation[UccSettingsItemViewModel.ATTENDANTHUB].Value = $"{urlScheme}{this._uccHost}/AttendantService";
            this.SettingInformation[UccSettingsItemViewModel.DASHBOARDHUB].Value = $"{urlScheme}{this._uccHost}/DashboardService";
            this.SettingInformation[UccSettingsItemViewModel.REMOTEPRESENCEHUB].Value = $"{urlScheme}{this._uccHost}/remotepresence/signalr/hubs";
            this.SettingInformation[UccSettingsItemViewModel.CALLPROPERTYSERVICE].Value = $"{urlScheme}{this._uccHost}/CallPropertyService/CallPropertyManager.svc";
        }

        /// <summary>
        /// Returns the stored password or a mask of it for the given hub. A null or whitespace
        /// password always yields an empty string.
        /// </summary>
        private string GetPasswordOrBullets(HubType hubType, bool getBulletsString = false)
        {
            if (hubType == HubType.Dashboard)
            {
                if (getBulletsString)
                {
                    // The mask is always 20 '●' characters, whatever the length of the stored
                    // password.
                    return string.IsNullOrWhiteSpace(this.DashboardIdentityModel.Password) ? string.Empty : new string('●', 20);
                }

                return string.IsNullOrWhiteSpace(this.DashboardIdentityModel.Password) ? string.Empty : this.DashboardIdentityModel.Password;
            }

            if (hubType == HubType.Attendant)
            {
                if (getBulletsString)
                {
                    return string.IsNullOrWhiteSpace(this.AttendantIdentityModel.Password) ? string.Empty : new string('●', 20);
                }

                return string.IsNullOrWhiteSpace(this.AttendantIdentityModel.Password) ? string.Empty : this.AttendantIdentityModel.Password;
            }

            // Any hub type other than dashboard or attendant has no password here. It returns 20
            // bullets when a mask is requested and an empty string otherwise.
            return getBulletsString ? new string('●', 20) : string.Empty;
        }
    }
}
