/*
 * Backs the UCC settings screen. Each UCC group in the UCC configuration module is loaded into a
 * list of item view models, and each gets a UCC manager from the UCC service. Add, save, cancel,
 * delete, collapse and duplicate commands then act on that list and on the configuration. Editing
 * state lives in NewUcc (a draft not yet listed), _backupNewUcc (a draft stashed while another
 * entry is selected) and SelectedUcc. Discovered UCCs come back through a callback registered on
 * the core service; they are stored under a Discovered child group of their parent's configuration
 * and listed as extra entries. LoadUccData must be called after construction to fill the list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Interface;
using Solsaren.Jalvatra.Snapper.Service;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// The UCC settings view model.
    /// </summary>
    public class UccSettingsViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger(nameof(UccSettingsViewModel));

        /// <summary>
        /// Keys for the child values of a UCC configuration group. The same strings index
        /// SettingInformation and Config.Value, and ISAUTODISCOVER is also compared with
        /// property-change names.
        /// </summary>
        private const string _DISCOVERED = "Discovered";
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
        private const string ISADVANCED = "IsAdvanced";
        private const string ISAUTODISCOVER = "IsAutodiscover";
        private const string ISREMOTEPRESENCE = "IsRemotePresence";
        private const string ISUPDATEAGENTPRESENCE = "IsUpdateAgentPresence";
        /// <summary>
        /// _generalModule supplies the access-control toggle and its commit events.
        /// _uccConfigModule holds one child group per configured UCC and is committed after changes
        /// to them.
        /// </summary>
        private readonly ConfigurableGroup _generalModule;
        private readonly ConfigurableGroup _uccConfigModule;
        /// <summary>
        /// One token source per entry whose manager was built. It is added in BuildUccManager and
        /// cancelled and removed in DeleteAction. Keys are view model instances, so an entry can
        /// only be built again after it is removed.
        /// </summary>
        private readonly Dictionary<UccSettingsItemViewModel, CancellationTokenSource> _uccCancellationTokenSourceDictionary;
        private readonly IUccService _uccService;
        private Solsaren.Jalvatra.Snapper.Service.IIdentityService _identityService;
        private ObservableCollection<IUccSetting> _uccList;
        /// <summary>
        /// Holds a draft new UCC while an existing entry is selected, so AddUccAction can reopen
        /// it. It is cleared when the draft is saved, cancelled or deleted.
        /// </summary>
        private UccSettingsItemViewModel _backupNewUcc;
        private UccSettingsItemViewModel _newUcc;
        private IUccSetting _selectedUcc;

        private bool _featureToggleAccessControl;
        private bool _isDiscovering;

        /// <summary>
        /// Read once from the identity service. Any value other than ClientType.Snapper saves each
        /// entry as it loads and leaves out the remote-presence service.
        /// </summary>
        private ClientType _selectedClientType;

        /// <summary>
        /// Initializes a new instance of the <see cref="UccSettingsViewModel"/> class.
        /// </summary>
        public UccSettingsViewModel()
        {
            // Services come from the toolkit's default provider, so they must be registered before
            // this view model is created; GetRequiredService throws if one is missing.
            var config = Ioc.Default.GetRequiredService<Solsaren.Jalvatra.Snapper.Configuration.IConfigurationService>();
            var coreService = Ioc.Default.GetRequiredService<CoreService>();
            var uccService = Ioc.Default.GetRequiredService<UccService>();
            var identityService = Ioc.Default.GetRequiredService<Solsaren.Jalvatra.Snapper.Service.IIdentityService>();

            _selectedClientType = identityService.ClientType;

            _identityService = Ioc.Default.GetRequiredService<Solsaren.Jalvatra.Snapper.Service.IIdentityService>();

            _generalModule = config.GerneralModule;
            _uccConfigModule = config.UccConfigModule;
            _uccService = uccService ?? throw new ArgumentNullException(nameof(uccService));
            _uccList = new ObservableCollection<IUccSetting>();
            _uccCancellationTokenSourceDictionary = new Dictionary<UccSettingsItemViewModel, CancellationTokenSource>();

            AddUccCommand = new RelayCommand(AddUccAction);
            SaveCommand = new RelayCommand<IUccSetting>(SaveAction);
            CancelCommand = new RelayCommand<IUccSetting>(CancelAction);
            DeleteCommand = new RelayCommand<UccSettingsItemViewModel>(DeleteAction);
            CollapseCommand = new RelayCommand<IUccSetting>(CollapseAction);
            DuplicateUccCommand = new RelayCommand<IUccSetting>(DuplicateAction);

            // Initial toggle value; later changes arrive through OnCommitUpdateEvent.
            _featureToggleAccessControl = _generalModule.GetBool("FeatureToggleAccessControl");
            _generalModule.CommitUpdateEvent += OnCommitUpdateEvent;

            // Listens to its own notifications, so that selecting an entry can stash an open draft
            // in OnPropertyChanged.
            PropertyChanged += OnPropertyChanged;


            // Discovery results for every manager come back through OnDiscoveredUccManager.
            coreService.RegisterDiscoverdUccManager(OnDiscoveredUccManager);
        }

        /// <summary>
        /// Gets add UCC command.
        /// </summary>
        public ICommand AddUccCommand { get; }

        /// <summary>
        /// Gets save command.
        /// </summary>
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Gets cancel command.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets delete command.
        /// </summary>
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// Gets collapse command.
        /// </summary>
        public ICommand CollapseCommand { get; }

        /// <summary>
        /// Gets duplicate UCC command.
        /// </summary>
        public ICommand DuplicateUccCommand { get; }

        /// <summary>
        /// Gets or sets UCC list.
        /// </summary>
        public ObservableCollection<IUccSetting> UccList
        {
            get
            {
                return _uccList;
            }

            set
            {
                _uccList = value;
                // Replacing the collection raises a change notification; adding to it relies on
                // the collection's own events.
                OnPropertyChanged(nameof(UccList));
            }
        }

        /// <summary>
        /// Gets or sets new Ucc.
        /// </summary>
        public UccSettingsItemViewModel NewUcc
        {
            get
            {
                return _newUcc;
            }

            set
            {
                // Moves the item-change subscription from the old draft to the new one, so the
                // current draft reports IsAutodiscover changes. Assigning _newUcc directly skips
                // this.
                if (_newUcc != null)
                {
                    _newUcc.PropertyChanged -= OnUccSettingsItemViewModelPropertyChanged;
                }

                _newUcc = value;
                if (_newUcc != null)
                {
                    _newUcc.PropertyChanged += OnUccSettingsItemViewModelPropertyChanged;
                }

                OnPropertyChanged(nameof(NewUcc));
            }
        }

        /// <summary>
        /// Gets or sets selected Ucc.
        /// </summary>
        public IUccSetting SelectedUcc
        {
            get
            {
                return _selectedUcc;
            }

            set
            {
                // Raising this notification also runs OnPropertyChanged, which stashes any open
                // draft.
                _selectedUcc = value;
                OnPropertyChanged(nameof(SelectedUcc));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to discover.
        /// </summary>
        public bool IsDiscovering
        {
            get { return _isDiscovering; }
            set
            {
                _isDiscovering = value;
                OnPropertyChanged(nameof(IsDiscovering));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to access control.
        /// </summary>
        public bool FeatureToggleAccessControl
        {
            get { return _featureToggleAccessControl; }
            set
            {
                _featureToggleAccessControl = value;
                OnPropertyChanged(nameof(FeatureToggleAccessControl));
            }
        }

        /// <summary>
        /// Load Ucc data.
        /// </summary>
        public void LoadUccData()
        {
            _log.Debug("LoadUccData");

            // Auto-discovering entries are collected here and started only after the loop, once
            // every entry has been listed and has had BuildUccManager run.
            List<UccSettingsItemViewModel> discoveringUccList = new List<UccSettingsItemViewModel>();

            // Only ConfigurableGroup children are read, and those with more child items come
            // first. For example, groups with 14, 9 and 12 items load in the order 14, 12, 9.
            var uccGroups = _uccConfigModule.ConfigurableItems.OfType<ConfigurableGroup>().OrderByDescending(u => u.ConfigurableItems.Count);
            foreach (var uccGroup in uccGroups)
            {
                var uccSettingsItemViewModel = new UccSettingsItemViewModel(uccGroup, _uccService, false, _selectedClientType);

                // For other client types each entry goes through DisableUnsupportedFeatures, which
                // checks for a duplicate name, saves the entry and commits the module.
                if (_selectedClientType != ClientType.Snapper)
                {
                    DisableUnsupportedFeatures(uccSettingsItemViewModel);
                }

                UccList.Add(uccSettingsItemViewModel);
                // Subscribed after adding, so a change to any loaded entry's IsAutodiscover flag
                // updates IsDiscovering.
                uccSettingsItemViewModel.PropertyChanged += OnUccSettingsItemViewModelPropertyChanged;

                if (uccSettingsItemViewModel.SettingInformation[ISAUTODISCOVER].GetConvertedValue<bool>())
                {
                    // Set when any loaded entry has auto-discover on; OnDiscoveredUccManager sets
                    // it back to false.
                    IsDiscovering = true;
                    discoveringUccList.Add(uccSettingsItemViewModel);
                }

                _log.Info($"UCC added to settings: {uccSettingsItemViewModel.SettingInformation[NAME].Value} - {uccSettingsItemViewModel.UccHost}");

                BuildUccManager(uccSettingsItemViewModel);
            }

            foreach (var dacg in discoveringUccList)
            {
                dacg.StartDiscoverTask();
            }
        }

        /// <summary>
        /// Builds an identity with a new Guid and a hub authentication provider. Credentials are
        /// set only when both username and password are non-empty; otherwise the model is returned
        /// without them.
        /// </summary>
        private IdentityModel CreateIdentityModel(string username, string password)
        {
            var authenticationProvider = new HubAuthenticationProvider();
            var identityModel = new IdentityModel(Guid.NewGuid(), authenticationProvider);

            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                identityModel.Username = username;
                identityModel.Password = password;
            }

            return identityModel;
        }

        /// <summary>
        /// Registers a manager for one entry with dashboard and call-control services. Remote
        /// presence is added only when the entry enables it, its hub is non-empty and the client
        /// type is Snapper. Dictionary.Add throws if the entry already has a token source, so the
        /// entry must pass through DeleteAction before it is built again, as SaveAction does for
        /// edits.
        /// </summary>
        private void BuildUccManager(UccSettingsItemViewModel uccSettingsItemViewModel)
        {
            string name = uccSettingsItemViewModel.SettingInformation[NAME].GetConvertedValue<string>();
            var uccManagerInfo = new UccManagerInfo(name);

            uccManagerInfo.Services.Add(new UccServiceInfo(
                hub: uccSettingsItemViewModel.SettingInformation[DASHBOARDHUB].GetConvertedValue<string>(),
                name: name,
                identity: uccSettingsItemViewModel.DashboardIdentityModel,
                serviceInfoType: ServiceInfoType.Dashboard));

            uccManagerInfo.Services.Add(new UccServiceInfo(
               hub: uccSettingsItemViewModel.SettingInformation[ATTENDANTHUB].GetConvertedValue<string>(),
               name: name,
               identity: uccSettingsItemViewModel.AttendantIdentityModel,
               serviceInfoType: ServiceInfoType.CallControl));

            string remotePresenceHub = uccSettingsItemViewModel.SettingInformation[REMOTEPRESENCEHUB].GetConvertedValue<string>();

            if (uccSettingsItemViewModel.SettingInformation[ISREMOTEPRESENCE].GetConvertedValue<bool>() && !string.IsNullOrEmpty(remotePresenceHub)
                && _selectedClientType == ClientType.Snapper)
            {
                uccManagerInfo.Services.Add(new UccServiceInfo(
                  hub: remotePresenceHub,
                  name: name,
                  identity: uccSettingsItemViewModel.RemotePresenceIdentityModel,
                  serviceInfoType: ServiceInfoType.RemotePresence));
            }

            var uccCancellationTokenSource = new CancellationTokenSource();
            _uccCancellationTokenSourceDictionary.Add(uccSettingsItemViewModel, uccCancellationTokenSource);

            var uccManager = _uccService.CreateUccManager(uccManagerInfo, uccCancellationTokenSource.Token);

            // If the token was cancelled by the time CreateUccManager returned, the entry is not
            // initialized with the manager.
            if (!uccCancellationTokenSource.IsCancellationRequested)
            {
                uccSettingsItemViewModel.InitializeTask(uccManager, uccCancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Handles discovery results. The sender is the manager that ran discovery, and its entry
        /// in UccList is the parent, whose configuration holds a Discovered child group. Each
        /// discovered unit is matched by name against groups stored there; if none matches, a new
        /// group is created and committed. LoadDiscoveredData then lists the unit. Any exception is
        /// logged and the handler returns.
        /// </summary>
        private void OnDiscoveredUccManager(object sender, DiscoveredUccManager args)
        {
            try
            {
                var uccManager = (IUccManager)sender;
                // Cleared on every callback, even one with no results.
                IsDiscovering = false;

                if (!args.UccManagers.Any())
                {
                    return;
                }

                var parent = UccList.OfType<UccSettingsItemViewModel>().FirstOrDefault(vm => vm.UccManager.Equals(uccManager));
                // The Discovered group is created and committed on first use, so later results
                // reuse it.
                var dicoveredUccGroup = parent.Config.Group(_DISCOVERED) as ConfigurableGroup;
                if (dicoveredUccGroup == null)
                {
                    dicoveredUccGroup = new ConfigurableGroup(_DISCOVERED, null);
                    parent.Config.AddItem(dicoveredUccGroup);
                    parent.Config.Commit();
                }

                foreach (var uccUnit in args.UccManagers)
                {
                    ConfigurableGroup uccGroup = null;
                    // The loop has no break: if several stored groups share the name, the last one
                    // wins.
                    foreach (var ug in dicoveredUccGroup.ConfigurableItems.OfType<ConfigurableGroup>())
                    {
                        if (ug.Value(NAME).Value.Equals(uccUnit.Name))
                        {
                            uccGroup = ug;
                        }
                    }

                    if (uccGroup == null)
                    {
                        // A new discovered group gets a Guid name and four values: the unit name,
                        // IsVisible true, IsRemotePresence false, and DCISkill set to its own key
                        // string.
                        uccGroup = new ConfigurableGroup(Guid.NewGuid().ToString(), $"Discovered ucc {uccUnit.Name}");
                        var uccUnitName = new ConfigurableValue(NAME, null, false, null, true, true)
                        {
                            Value = uccUnit.Name,
                        };

                        var uccUnitVisible = new ConfigurableValue("IsVisible", null, false, null, true, true)
                        {
                            Value = true.ToString(),
                        };

                        var uccUnitRemotePresence = new ConfigurableValue(ISREMOTEPRESENCE, null, false, null, true, true)
                        {
                            Value = false.ToString(),
                        };

                        var uccUnitDcisKill = new ConfigurableValue(DCISKILL, null, false, null, true, true)
                        {
                            Value = DCISKILL,
                        };

                        uccGroup.AddItem(uccUnitName);
                        uccGroup.AddItem(uccUnitVisible);
                        uccGroup.AddItem(uccUnitRemotePresence);
                        uccGroup.AddItem(uccUnitDcisKill);
                        uccGroup.Commit();

                        dicoveredUccGroup.AddItem(uccGroup);
                        // The parent's configuration is committed once for each newly stored unit.
                        parent.Config.Commit();
                    }

                    LoadDiscoveredData(uccGroup, parent, uccUnit);
                }
            }
            catch (Exception ex)
            {
                _log.Error("OnDiscoveredUccManager error", ex);
            }
        }

        /// <summary>
        /// Lists a discovered unit unless some entry already has its name, compared ignoring case;
        /// for example, a discovered "ucc1" is skipped when "UCC1" is listed. The new entry takes
        /// its host and configuration from the parent.
        /// </summary>
        private void LoadDiscoveredData(ConfigurableGroup discoveredUccGroup, UccSettingsItemViewModel parent, IUccManager uccManager)
        {
            var discoverdUccName = discoveredUccGroup.Value(NAME).Value;
            if (UccList.Any(u => u.UccName.Equals(discoverdUccName, StringComparison.OrdinalIgnoreCase)))
            {
                // Ucc with same name already exist in list.
                return;
            }

            var uccModel = new DiscoveredSettingsItemViewModel(discoveredUccGroup, parent.UccHost, false, _selectedClientType);
            uccModel.Initialize(uccManager, _uccService, parent.Config);
            UccList.Add(uccModel);
        }

        /// <summary>
        /// Reacts only to SelectedUcc changes. Selecting an entry while a draft is open stashes the
        /// draft in _backupNewUcc and closes it, so AddUccAction can reopen it unchanged.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(SelectedUcc))
            {
                return;
            }

            // Backup newUcc when selecting existing Ucc
            if (SelectedUcc != null && NewUcc != null)
            {
                _backupNewUcc = NewUcc;

                NewUcc = null;
            }
        }

        /// <summary>
        /// Reopens the stashed draft if there is one, else creates an entry over an unsaved group
        /// with a Guid name. Clearing SelectedUcc afterwards stashes nothing, because the selection
        /// is then null.
        /// </summary>
        private void AddUccAction()
        {
            var uccSettingsItemViewModel = _backupNewUcc ?? new UccSettingsItemViewModel(new ConfigurableGroup(Guid.NewGuid().ToString(), null), _uccService, false, _selectedClientType);

            NewUcc = uccSettingsItemViewModel;
            SelectedUcc = null;
        }

        /// <summary>
        /// Copies an entry's IsAutodiscover value into IsDiscovering whenever that property
        /// changes; other property names are ignored.
        /// </summary>
        private void OnUccSettingsItemViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(ISAUTODISCOVER, StringComparison.OrdinalIgnoreCase))
            {
                UccSettingsItemViewModel uccSettingsItemViewModel = (UccSettingsItemViewModel)sender;
                IsDiscovering = uccSettingsItemViewModel.SettingInformation[ISAUTODISCOVER].GetConvertedValue<bool>();
            }
        }

        /// <summary>
        /// Saves a configured entry, or any other IUccSetting, and commits the UCC module. A new
        /// draft is added to the list. An edit to the name, hubs, credentials, call property
        /// service or remote presence is deleted and re-added, so its manager is rebuilt. An
        /// auto-discover change clears discovered UCCs or starts discovery, and other edits only
        /// commit. Exceptions, including a null argument, are logged, and the finally block clears
        /// SelectedUcc and NewUcc even after an early return.
        /// </summary>
        private void SaveAction(IUccSetting obj)
        {
            try
            {
                if (obj == null)
                {
                    throw new ArgumentNullException(nameof(obj));
                }

                if (obj is UccSettingsItemViewModel uccSettingsItemViewModel)
                {
                    if (UccAlreadyExists(uccSettingsItemViewModel))
                    {
                        // The entry records the name conflict and nothing is saved; the finally
                        // block still closes the draft.
                        uccSettingsItemViewModel.SetUccAlreadyExistsException();
                        return;
                    }

                    if (uccSettingsItemViewModel.Save() == false)
                    {
                        return;
                    }

                    bool requiresReset = true;
                    _backupNewUcc = null;

                    // On edit
                    if (!ReferenceEquals(uccSettingsItemViewModel, NewUcc))
                    {
                        // For an edit, re-adding is turned off unless a connection-related value
                        // is pending. Username and password values are null-checked before
                        // CommitPending is read, since the group may lack them.
                        requiresReset = false;

                        // If any changes that requires readding UCC
                        if (
                            uccSettingsItemViewModel.Config.Value(NAME).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(DASHBOARDHUB).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(DASHBOARDHUBUSERNAME) != null && uccSettingsItemViewModel.Config.Value(DASHBOARDHUBUSERNAME).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(DASHBOARDHUBPASSWORD) != null && uccSettingsItemViewModel.Config.Value(DASHBOARDHUBPASSWORD).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(ATTENDANTHUB).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(ATTENDANTHUBUSERNAME) != null && uccSettingsItemViewModel.Config.Value(ATTENDANTHUBUSERNAME).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(ATTENDANTHUBPASSWORD) != null && uccSettingsItemViewModel.Config.Value(ATTENDANTHUBPASSWORD).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(REMOTEPRESENCEHUB).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(CALLPROPERTYSERVICE).CommitPending ||
                            uccSettingsItemViewModel.Config.Value(ISREMOTEPRESENCE).CommitPending)
                        {
                            // DeleteAction removes the config group, list entry, token source and
                            // manager and unsubscribes the entry. Setting the field directly
                            // bypasses the NewUcc setter, and requiresReset sends the entry
                            // through the re-add block below like a new draft.
                            DeleteAction(uccSettingsItemViewModel);
                            _newUcc = uccSettingsItemViewModel;
                            requiresReset = true;
                        }
                        else if (uccSettingsItemViewModel.Config.Value(ISAUTODISCOVER).CommitPending)
                        {
                            // if isAutodiscover is false, remove all previously discovered UCCs
                            if (!uccSettingsItemViewModel.SettingInformation[ISAUTODISCOVER].GetConvertedValue<bool>())
                            {
                                // Discovered groups are removed from the configuration and their
                                // managers from the service; the module commit below persists the
                                // removal.
                                var dicoveredUccGroup = uccSettingsItemViewModel.Config.Group(_DISCOVERED) as ConfigurableGroup;
                                if (dicoveredUccGroup != null)
                                {
                                    RemoveDiscoveredUccsFromConfig(dicoveredUccGroup);
                                    _uccService.RemoveDiscoveredUccManagers(uccSettingsItemViewModel.UccManager);
                                }
                            }
                            else
                            {
                                // Discovery runs on the thread pool and is not awaited, so
                                // SaveAction returns first and the results arrive later through
                                // OnDiscoveredUccManager.
                                Task.Run(async () =>
                                {
                                    await _uccService.Discover(uccSettingsItemViewModel.UccManager);
                                });
                            }

                            _uccConfigModule.Commit();
                        }
                        else if (uccSettingsItemViewModel.Config.Value(DCISKILL).CommitPending || uccSettingsItemViewModel.Config.Value(ISUPDATEAGENTPRESENCE).CommitPending)
                        {
                            // DCISkill and IsUpdateAgentPresence changes need no manager rebuild;
                            // committing is enough.
                            _uccConfigModule.Commit();
                        }
                    }

                    if (requiresReset)
                    {
                        // Clearing NewUcc unsubscribes the draft. The config group is then added
                        // and committed, the entry is listed, and its manager is built.
                        NewUcc = null;

                        _uccConfigModule.AddItem(uccSettingsItemViewModel.Config);
                        _uccConfigModule.Commit();

                        UccList.Add(uccSettingsItemViewModel);

                        BuildUccManager(uccSettingsItemViewModel);
                    }
                }
                else
                {
                    // An IUccSetting that is not a UccSettingsItemViewModel is saved, then the UCC
                    // module is committed.
                    if (obj.Save() == false)
                    {
                        return;
                    }

                    _uccConfigModule.Commit();
                }
            }
            catch (Exception ex)
            {
                _log.Error("SaveAction error", ex);
            }
            finally
            {
                SelectedUcc = null;
                NewUcc = null;
            }
        }

        /// <summary>
        /// Discards edits. A configured entry that is not listed but is the open draft is dropped
        /// without Cancel being called. A listed configured entry also drops any draft. In the
        /// remaining cases Cancel is called, the selection is cleared and IsDiscovering is reset.
        /// </summary>
        private void CancelAction(IUccSetting obj)
        {
            if (obj == null)
            {
                return;
            }

            if (obj is UccSettingsItemViewModel ucc)
            {
                var found = UccList.FirstOrDefault(x => x == ucc);

                if (found == null)
                {
                    if (ReferenceEquals(NewUcc, ucc))
                    {
                        _backupNewUcc = null;

                        NewUcc = null;
                        return;
                    }
                }
                else
                {
                    _backupNewUcc = null;

                    NewUcc = null;
                }
            }

            obj.Cancel();
            SelectedUcc = null;

            IsDiscovering = false;
        }

        /// <summary>
        /// Removes a listed configured entry. Its config group and all discovered child groups are
        /// removed and committed, it leaves the list, its tokens are cancelled, and its manager is
        /// removed from the service. Deleting the unlisted draft only drops it. SaveAction also
        /// calls this when an edit needs a rebuilt manager.
        /// </summary>
        private void DeleteAction(UccSettingsItemViewModel obj)
        {
            if (obj == null)
            {
                SelectedUcc = null;
                return;
            }

            // Unsubscribed first, so even a dropped draft stops updating IsDiscovering.
            obj.PropertyChanged -= OnUccSettingsItemViewModelPropertyChanged;

            var item = UccList.FirstOrDefault(x => x == obj);

            if (item == null)
            {
                if (ReferenceEquals(NewUcc, obj))
                {
                    _backupNewUcc = null;

                    NewUcc = null;
                }

                return;
            }

            SelectedUcc = null;

            // The group is matched by the entry's configuration name, which for entries created
            // here is a Guid string.
            var uccGroup = _uccConfigModule?.ConfigurableItems.OfType<ConfigurableGroup>().FirstOrDefault(x => x.Name.Equals(item.Config.Name));

            if (uccGroup != null)
            {
                var dicoveredUccGroup = uccGroup.Group(_DISCOVERED) as ConfigurableGroup;
                if (dicoveredUccGroup != null)
                {
                    RemoveDiscoveredUccsFromConfig(dicoveredUccGroup);
                }

                _uccConfigModule.RemoveItem(uccGroup);

                _uccConfigModule.Commit();
            }

            UccList.Remove(item);

            IsDiscovering = false;

            // Cancels the token passed to CreateUccManager and InitializeTask, then removes it so
            // the entry can be built again.
            if (_uccCancellationTokenSourceDictionary.ContainsKey(obj))
            {
                _uccCancellationTokenSourceDictionary[obj].Cancel();
                _uccCancellationTokenSourceDictionary.Remove(obj);
            }

            if (obj.UccManager != null)
            {
                // The discovery token is cancelled and disposed only if it is not already
                // cancelled.
                if (obj.DiscoverTokenSource != null && !obj.DiscoverTokenSource.IsCancellationRequested)
                {
                    obj.DiscoverTokenSource.Cancel();
                    obj.DiscoverTokenSource.Dispose();
                }

                _uccService.RemoveUccManager(obj.UccManager, false);
            }

            // After any deletion, every remaining configured entry has StartDiscoverTask called
            // again.
            foreach (var ucc in UccList)
            {
                if (ucc is UccSettingsItemViewModel)
                {
                    ((UccSettingsItemViewModel)ucc).StartDiscoverTask();
                }
            }
        }

        /// <summary>
        /// Finds the first entry whose UccName equals the candidate's Name value, case-sensitive. A
        /// matching discovered entry is removed from the list and does not count, and a match with
        /// the candidate itself (an edit) does not count; any other match does. For example, saving
        /// "Main" while a configured "Main" is listed returns true.
        /// </summary>
        private bool UccAlreadyExists(UccSettingsItemViewModel newUcc)
        {
            var oldUcc = UccList.FirstOrDefault(u => u.UccName == newUcc.SettingInformation[NAME].Value.ToString());
            if (oldUcc != null)
            {
                if (oldUcc is DiscoveredSettingsItemViewModel discovered)
                {
                    UccList.Remove(discovered);
                    return false;
                }

                if (oldUcc is UccSettingsItemViewModel configured)
                {
                    if (configured == newUcc)
                    {
                        return false;
                    }

                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes each discovered child group from the given Discovered group, after first
        /// removing its list entry; callers commit the module afterwards.
        /// </summary>
        private void RemoveDiscoveredUccsFromConfig(ConfigurableGroup discoveredGroup)
        {
            var discoveredGroups = discoveredGroup.ConfigurableItems.OfType<ConfigurableGroup>();
            foreach (var dg in discoveredGroups)
            {
                RemoveDiscoveredUcc(dg);
                discoveredGroup.RemoveItem(dg);
            }
        }

        /// <summary>
        /// Toggles expansion: choosing the selected entry collapses it, and any other entry becomes
        /// selected.
        /// </summary>
        private void CollapseAction(IUccSetting obj)
        {
            if (obj == null)
            {
                return;
            }

            SelectedUcc = (SelectedUcc == obj) ? null : obj;
        }

        /// <summary>
        /// Opens the stashed draft or a new one, copies every setting from the source into it and
        /// gives it a numbered name. A null argument throws out of the command, since nothing here
        /// catches it.
        /// </summary>
        private void DuplicateAction(IUccSetting obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (obj is UccSettingsItemViewModel uccSettingsItemViewModel)
            {
                IsDiscovering = false;
                AddUccAction();
                // The name base is the text before the first space. The suffix is one more than
                // the number of entries whose name contains that base (case-sensitive): copying
                // "Main UCC" while "Main UCC" and "Main - 2" are listed gives "Main - 3".
                var settingsOldUccName = uccSettingsItemViewModel.SettingInformation[NAME].GetConvertedValue<string>().Split(' ')[0];
                var copyFrom = UccList.Count(x => x.UccName.Contains(settingsOldUccName)) + 1;
                NewUcc.SettingInformation[NAME].Value = $"{settingsOldUccName} - {copyFrom}";
                // The host and all hub, credential and flag values are copied; the draft is stored
                // only once SaveAction runs.
                NewUcc.UccHost = uccSettingsItemViewModel.UccHost;
                NewUcc.SettingInformation[DASHBOARDHUB].Value = uccSettingsItemViewModel.SettingInformation[DASHBOARDHUB].Value;
                NewUcc.SettingInformation[DASHBOARDHUBUSERNAME].Value = uccSettingsItemViewModel.SettingInformation[DASHBOARDHUBUSERNAME].Value;
                NewUcc.SettingInformation[DASHBOARDHUBPASSWORD].Value = uccSettingsItemViewModel.SettingInformation[DASHBOARDHUBPASSWORD].Value;
                NewUcc.SettingInformation[ATTENDANTHUB].Value = uccSettingsItemViewModel.SettingInformation[ATTENDANTHUB].Value;
                NewUcc.SettingInformation[ATTENDANTHUBUSERNAME].Value = uccSettingsItemViewModel.SettingInformation[ATTENDANTHUBUSERNAME].Value;
                NewUcc.SettingInformation[ATTENDANTHUBPASSWORD].Value = uccSettingsItemViewModel.SettingInformation[ATTENDANTHUBPASSWORD].Value;
                NewUcc.SettingInformation[REMOTEPRESENCEHUB].Value = uccSettingsItemViewModel.SettingInformation[REMOTEPRESENCEHUB].Value;
                NewUcc.SettingInformation[CALLPROPERTYSERVICE].Value = uccSettingsItemViewModel.SettingInformation[CALLPROPERTYSERVICE].Value;
                NewUcc.SettingInformation[DCISKILL].Value = uccSettingsItemViewModel.SettingInformation[DCISKILL].Value;
                NewUcc.SettingInformation[ISADVANCED].Value = uccSettingsItemViewModel.SettingInformation[ISADVANCED].Value;
                NewUcc.SettingInformation[ISAUTODISCOVER].Value = uccSettingsItemViewModel.SettingInformation[ISAUTODISCOVER].Value;
                NewUcc.SettingInformation[ISREMOTEPRESENCE].Value = uccSettingsItemViewModel.SettingInformation[ISREMOTEPRESENCE].Value;
                NewUcc.SettingInformation[ISUPDATEAGENTPRESENCE].Value = uccSettingsItemViewModel.SettingInformation[ISUPDATEAGENTPRESENCE].Value;
            }
        }

        /// <summary>
        /// Removes the discovered list entry named by the group's Name value. If none matches,
        /// Remove receives null and the list is unchanged.
        /// </summary>
        private void RemoveDiscoveredUcc(ConfigurableGroup discoveredGroup)
        {
            if (discoveredGroup == null)
            {
                throw new ArgumentNullException("discoveredGroup");
            }

            var discoveredName = discoveredGroup.Value(NAME).Value;
            var uccVM = UccList.OfType<DiscoveredSettingsItemViewModel>().FirstOrDefault(u => u.UccName == discoveredName);
            UccList.Remove(uccVM);
        }

        /// <summary>
        /// Called only from LoadUccData for non-Snapper client types. It applies the same
        /// duplicate-name check as SaveAction, then saves the entry and commits the UCC module.
        /// </summary>
        private void DisableUnsupportedFeatures(UccSettingsItemViewModel uccSettingsItemViewModel)
        {
            if (UccAlreadyExists(uccSettingsItemViewModel))
            {
                uccSettingsItemViewModel.SetUccAlreadyExistsException();
                return;
            }

            if (uccSettingsItemViewModel.Save() == false)
            {
                return;
            }

            _uccConfigModule.Commit();
        }

        /// <summary>
        /// Updates the access-control toggle when a commit reports that item as Added, with the
        /// name compared ignoring case. bool.Parse throws on text other than true or false. The
        /// backing field is set directly, so no change notification is raised.
        /// </summary>
        private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
            {
                var update = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Added &&
                                                                         u.ConfigurableItem.Name.Equals("FeatureToggleAccessControl", StringComparison.OrdinalIgnoreCase));

                if (update != null)
                {
                    var eventChange = bool.Parse((update.ConfigurableItem as ConfigurableValue).Value);

                    if (eventChange != _featureToggleAccessControl)
                    {
                        _featureToggleAccessControl = eventChange;
                    }
                }
            }
        }
    }
}
