/*
 * Runs the general settings page. It builds a table of setting items keyed by name, each with a
 * value type and a flag, and fills it from the general configuration module. After that, every
 * change to an item's value is written back through ConfigurationModuleHelper. Per-setting
 * delegates keep dependent settings consistent and add or remove the wrap-up and advanced
 * statistics entries in the main menu; most are installed before loading, and the feature toggle
 * access control pair only after. A loop after loading normalizes some stored values, maps enum
 * values to display strings, and subscribes each item for saving and restart notices. The class
 * also supplies the option lists the page binds to and takes SLA values pushed from the advanced
 * statistics view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using CommunityToolkit.Mvvm.Messaging;
using log4net;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using System.Windows.Controls;
using Solsaren.Jalvatra.Snapper.Enum;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class GeneralSettingsViewModel : ObservableRecipient, ISettingPage
    {
        #region Constructor

        public GeneralSettingsViewModel()
        {
            var configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();
            Config = configurationService.GerneralModule;

            // Every delegate and the loop below find their items in this table by key. The
            // delegates look up other settings, such as SNAPPERLAYOUT or ALWAYSONTOP, with the
            // indexer and no ContainsKey check. Removing one of those entries would make the
            // delegate that reads it throw KeyNotFoundException when it runs.
            SettingInformation = new Dictionary <string, SettingItemViewModel>
            {
                { ENABLEAUTOMATICANSWER, new SettingItemViewModel(typeof(bool), false) },
                { ENABLEAUTOMATICUCCANSWER, new SettingItemViewModel(typeof(bool), false) },
                { DISABLERESTOREACTIVEWINDOW, new SettingItemViewModel(typeof(bool), false) },
                { AUTOMATICANSWERINTERVAL, new SettingItemViewModel(typeof(int), false) },
                { ENABLEPRESENCETOBUSY, new SettingItemViewModel(typeof(bool), false) },
                { SHOWWRAPUPMENUBUTTON, new SettingItemViewModel(typeof(bool), false) },
                { WRAPUPINCREASEINTERVAL, new SettingItemViewModel(typeof(int), false) },
                { QUICKDROPVALUE, new SettingItemViewModel(typeof(int), false) },
                { SLA1, new SettingItemViewModel(typeof(int), false) },
                { SLA2, new SettingItemViewModel(typeof(int), false) },
                { SLAFORMULA, new SettingItemViewModel(typeof(string), false) },
                { STATISTICSWAITTIME, new SettingItemViewModel(typeof(WaitTimeOption), false) },
                { ENABLERECORDINGCONTROL, new SettingItemViewModel(typeof(bool), false) },
                { ENABLEDESKTOPNOTIFICATIONS, new SettingItemViewModel(typeof(bool), false) },
                { SKIPCONFIRMCLICKTODIAL, new SettingItemViewModel(typeof(bool), false) },
                { DIALCOUNTRYCODE, new SettingItemViewModel(typeof(string), false) },
                { DIALOGUEFILTER, new SettingItemViewModel(typeof(ObservableCollection<DialogueValue>), false) },
                { AGENTSKILLFILTER, new SettingItemViewModel(typeof(int), false) },
                { AGENTOWNSKILLFILTER, new SettingItemViewModel(typeof(bool), false) },
                { SHOWAGENTUCCPRESENCE, new SettingItemViewModel(typeof(bool), false) },
                { SHOWAGENTLASTPRESENCECHANGETIMER, new SettingItemViewModel(typeof(LastPresenceChangeTimerOption), false) },
                { ENABLEADVANCEDSTATISTICS, new SettingItemViewModel(typeof(bool), false) },
                { CLIENTTYPE, new SettingItemViewModel(typeof(ClientType), true) },
                { TEAMSIDENTITYPROPERTY, new SettingItemViewModel(typeof(TeamsIdentityProperty), true) },
                { TEAMSCLIENTID, new SettingItemViewModel(typeof(string), true) },
                { FEATURETOGGLEACCESSCONTROL, new SettingItemViewModel(typeof(bool), false) },
                { FEATURETOGGLEACCESSCONTROLURL, new SettingItemViewModel(typeof(string), false) },
                { STAYSOPEN, new SettingItemViewModel(typeof(bool), false) },
                { SNAPPERLAYOUT, new SettingItemViewModel(typeof(SnapperLayoutType), false) },
                { ALWAYSONTOP, new SettingItemViewModel(typeof(bool), false) },
                { ATTACHEDTOCLIENT, new SettingItemViewModel(typeof(bool), false) },
                { ATTACHEDTORIGHTSIDE, new SettingItemViewModel(typeof(bool), false) },
                { MENULAYOUT, new SettingItemViewModel(typeof(Orientation), false) },
                { LANGUAGE, new SettingItemViewModel(typeof(string), true) }
            };

            // These enum value lists are built once here. Their setters raise change
            // notifications, so assigning a new list later refreshes any bound view.
            _statisticsWaitTimeValues = System.Enum.GetValues(typeof(WaitTimeOption)).Cast<WaitTimeOption>().ToList();
            _allAcceptedTypes = System.Enum.GetValues(typeof(AcceptedType)).Cast<AcceptedType>().ToList();
            _allMissedTypes = System.Enum.GetValues(typeof(MissedType)).Cast<MissedType>().ToList();
            _allDialogueTypes = System.Enum.GetValues(typeof(DialogueValue)).Cast<DialogueValue>().ToList();
            // Every modality value except Error is offered as a choice. The list is built in full
            // first and Error is then removed from it.
            var modalityTypeValues = System.Enum.GetValues(typeof(ExtendedModalityType)).Cast<ExtendedModalityType>().ToList();
            modalityTypeValues.Remove(ExtendedModalityType.Error);
            _allModalityValues = modalityTypeValues;
            _allAgentSort = System.Enum.GetValues(typeof(AgentSortType)).Cast<AgentSortType>().ToList();

            _allMenuOrientations = new List<RadioButtonItem>()
            {
                new RadioButtonItem(Orientation.Vertical, Resources.Properties.Resources.General_OrientationVertical),
                new RadioButtonItem(Orientation.Horizontal, Resources.Properties.Resources.General_OrientationHorizontal)
            };

            _allSnapperLayoutTypes = new List<RadioButtonItem>()
            {
                new RadioButtonItem(SnapperLayoutType.Classic, Resources.Properties.Resources.General_LayoutTypeClassic),
                new RadioButtonItem(SnapperLayoutType.Modern, Resources.Properties.Resources.General_LayoutTypeModern)
            };

            _allThemeTypes = new List<RadioButtonItem>()
            {
                new RadioButtonItem(ThemeType.Light, "Light theme"),
                new RadioButtonItem(ThemeType.Dark, "Dark theme")
            };

            _allLanguages = GetAvailableLanguages();
            // The order of these display strings is the mapping to the option enum. The loop below
            // picks the string at the option's integer value, so option value 1 shows the second
            // entry. The resource-string delegate turns the string back into the enum through
            // IndexOf.
            _allAgentLastPresenceChangeTimerOptions = new List<string>
            {
                Resources.Properties.Resources.Settings_GeneralAgentLastPresenceChangeTimer_Hidden,
                Resources.Properties.Resources.Settings_GeneralAgentLastPresenceChangeTimer_HoursToMinutes,
                Resources.Properties.Resources.Settings_GeneralAgentLastPresenceChangeTimer_HoursToSeconds
            };

            // Same index mapping as the timer options: ClientType cast to int selects the display
            // string here, and the string's position turns back into a ClientType.
            _allClientTypes = new List<string>
            {
                Resources.Properties.Resources.General_ClientTypeSkypeforBusiness,
                Resources.Properties.Resources.General_ClientTypeTeams,
                Resources.Properties.Resources.General_ClientTypeTeamsDirectRouting
            };
            // The third entry is a literal "Mail" rather than a nameof expression, so an identity
            // property value of 2 displays and resolves through that literal.
            _teamsIdentityProperties = new List<string>
            {
                nameof(TeamsIdentityProperty.ImAddress),
                nameof(TeamsIdentityProperty.UserPrincipalName),
                "Mail"
            };

            // We want to setup delegate before handling the application setting
            // because if user change the setting then the delegate will handle it.
            SetupModelDelegatesBeforeLoadSettings();

            // Runs with the delegates just installed, so rules such as the client type visibility
            // switches are applied to the loaded values too. The main, dashboard and advanced
            // statistics view model fields are still null here, so delegates that touch them only
            // store the value during this call.
            ConfigurationModuleHelper.LoadSettingsFromConfig(this);

            // We setup the delegate after handling the application setting on purpose to
            // avoid accidently save the setting when load the setting from configuration.
            SetupModelDelegatesAfterLoadSettings();

            // This loop runs after loading, so every value it reads is the stored one. Each item
            // is subscribed to OnPropertyChanged only at the end of its own iteration, so the
            // adjustments made in this switch happen before that subscription.
            foreach (KeyValuePair <string, SettingItemViewModel> setting in SettingInformation)
            {
                string key = setting.Key;

                switch (key)
                {
                    // Adding or removing a dialogue value changes the collection but not the
                    // item's Value reference, so collection changes are routed to a separate save.
                    case DIALOGUEFILTER:
                        ((ObservableCollection <DialogueValue>) setting.Value.Value).
                            CollectionChanged += (sender, args) => { OnCollectionChanged(DIALOGUEFILTER); };
                        break;
                    case SHOWAGENTLASTPRESENCECHANGETIMER:
                        var timerOption = (LastPresenceChangeTimerOption) setting.Value.Value;
                        // A stored option of 0 shows the Hidden string, 1 the hours-to-minutes
                        // string and 2 the hours-to-seconds string. A value outside 0 to 2 would
                        // throw ArgumentOutOfRangeException here.
                        setting.Value.ResourceStringValue = _allAgentLastPresenceChangeTimerOptions[(int) timerOption];
                        break;
                    case CLIENTTYPE:
                        var teamsClientType = (ClientType) setting.Value.Value;
                        setting.Value.ResourceStringValue = _allClientTypes[(int) teamsClientType];
                        break;
                    case TEAMSCLIENTID:
                        var teamsClientId = (string)setting.Value.Value;
                        // Decrypt is attempted only when the stored text is non-empty and does not
                        // parse as a GUID. An empty value or a plain GUID is left as it is.
                        if (!Guid.TryParse(teamsClientId, out _) && !string.IsNullOrEmpty(teamsClientId))
                        {
                            // For legacy support, where the TeamsClientId is encrypted in the settings
                            // If successful, the setting will be resaved and this will no longer be necessary
                            setting.Value.Value = Encryption.Decrypt(teamsClientId);
                        }
                        break;
                    case TEAMSIDENTITYPROPERTY:
                        var identityProperty = (TeamsIdentityProperty)setting.Value.Value;
                        setting.Value.ResourceStringValue = _teamsIdentityProperties[(int)identityProperty];
                        break;
                    case LANGUAGE:
                        // An empty language setting defaults to the listed name equal to the
                        // current UI culture's DisplayName. The list holds English names, so it
                        // stays null when no entry matches.
                        if (string.IsNullOrEmpty(setting.Value.Value.ToString()))
                        {
                            setting.Value.Value = _allLanguages.FirstOrDefault(c => c.Equals(CultureInfo.CurrentUICulture.DisplayName));
                        }
                        break;
                }

                // Each item gets its dictionary key as its Name, and saving the item relies on
                // that name.
                setting.Value.Name = setting.Key;
                // Subscribed after all values are loaded and adjusted, so only later Value changes
                // reach the save path.
                setting.Value.PropertyChanged += ( sender, args ) => OnPropertyChanged( sender, args );
            }

            // These lookups happen after loading, so the menu and dashboard updates in the
            // delegates take effect only for changes made once construction has finished.
            _mainViewModel = Ioc.Default.GetRequiredService<MainViewModel>();
            _dashboardViewModel = Ioc.Default.GetRequiredService<DashboardViewModel>();
            _advancedStatisticsViewModel = Ioc.Default.GetRequiredService<AdvancedStatisticsOverviewViewModel>();
            // SLA values edited in the advanced statistics view are pushed here and copied into
            // this page's items.
            _advancedStatisticsViewModel.AdvancedStatisticsSettingUpdated += OnAdvancedStatisticsSettingUpdated;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Used only to log cultures that cannot be resolved while the language list is built.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(nameof(GeneralSettingsViewModel));
        private string _error;

        public Dictionary< string, SettingItemViewModel > SettingInformation { get; }
        public ConfigurableGroup Config { get; }
        /// <summary>
        /// Setting this raises PropertyChanged for Error on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                OnPropertyChanged( nameof( Error ) );
            }
        }

        /// <summary>
        /// Cached on the first advanced statistics toggle, so the same menu item instance can be
        /// added and removed repeatedly.
        /// </summary>
        private MenuItemViewModel _advancedStatisticsItemViewModel;
        private readonly string _advancedStatisticsTitle = Resources.Properties.Resources.Title_AdvStatistics;

        private List<WaitTimeOption> _statisticsWaitTimeValues;
        public List<WaitTimeOption> StatisticsWaitTimeValues
        {
            get => _statisticsWaitTimeValues;
            set
            {
                _statisticsWaitTimeValues = value;
                OnPropertyChanged(nameof(StatisticsWaitTimeValues));
            }
        }

        private List<ExtendedModalityType> _allModalityValues;
        public List<ExtendedModalityType> AllModalityValues
        {
            get => _allModalityValues;
            set
            {
                _allModalityValues = value;
                OnPropertyChanged(nameof(AllModalityValues));
            }
        }
        private List<AcceptedType> _allAcceptedTypes;
        public List<AcceptedType> AllAcceptedTypes
        {
            get => _allAcceptedTypes;
            set
            {
                _allAcceptedTypes = value;
                OnPropertyChanged(nameof(AllAcceptedTypes));
            }
        }

        private List<MissedType> _allMissedTypes;
        public List<MissedType> AllMissedTypes
        {
            get => _allMissedTypes;
            set
            {
                _allMissedTypes = value;
                OnPropertyChanged(nameof(AllMissedTypes));
            }
        }

        private List<DialogueValue> _allDialogueTypes;
        public List<DialogueValue> AllDialogueTypes
        {
            get => _allDialogueTypes;
            set
            {
                _allDialogueTypes = value;
                OnPropertyChanged(nameof(AllDialogueTypes));
            }
        }

        private List<AgentSortType> _allAgentSort;

        private List<string> _allAgentLastPresenceChangeTimerOptions;
        public List<string> AllAgentLastPresenceChangeTimerOptions
        {
            get => _allAgentLastPresenceChangeTimerOptions;
            set
            {
                _allAgentLastPresenceChangeTimerOptions = value;
                OnPropertyChanged(nameof(AllAgentLastPresenceChangeTimerOptions));
            }
        }

        private List<RadioButtonItem> _allMenuOrientations;
        public List<RadioButtonItem> AllMenuOrientations
        {
            get => _allMenuOrientations;
            set
            {
                _allMenuOrientations = value;
                OnPropertyChanged(nameof(AllMenuOrientations));
            }
        }

        private List<string> _allClientTypes;
        public List<string> AllClientTypes
        {
            get => _allClientTypes;
            set
            {
                _allClientTypes = value;
                OnPropertyChanged(nameof(AllClientTypes));
            }
        }

        private List<RadioButtonItem> _allThemeTypes;
        public List<RadioButtonItem> AllThemeType
        {
            get => _allThemeTypes;
            set
            {
                _allThemeTypes = value;
                OnPropertyChanged(nameof(AllThemeType));
            }
        }

        private ThemeType _selectedThemeType;
        public ThemeType SelectedThemeType
        {
            get => _selectedThemeType;
            set
            {
                _selectedThemeType = value;
                OnPropertyChanged(nameof(SelectedThemeType));
            }
        }

        private List<string> _teamsIdentityProperties;
        public List<string> TeamsIdentityProperties
        {
            get => _teamsIdentityProperties;
            set
            {
                _teamsIdentityProperties = value;
                OnPropertyChanged(nameof(TeamsIdentityProperties));
            }
        }

        private List<RadioButtonItem> _allSnapperLayoutTypes;
        public List<RadioButtonItem> AllSnapperLayoutTypes
        {
            get => _allSnapperLayoutTypes;
            set
            {
                _allSnapperLayoutTypes = value;
                OnPropertyChanged(nameof(AllSnapperLayoutTypes));
            }
        }

        private List<string> _allLanguages;
        public List<string> AllLanguages
        {
            get => _allLanguages;
            set
            {
                _allLanguages = value;
                OnPropertyChanged(nameof(AllLanguages));
            }
        }

        private DashboardViewModel _dashboardViewModel;
        private AdvancedStatisticsOverviewViewModel _advancedStatisticsViewModel;
        private MainViewModel _mainViewModel;

        private readonly string _wrapupTitle = Resources.Properties.Resources.Title_WrapUp;
        /// <summary>
        /// Cached wrap-up menu item, reused across visibility toggles in the same way as the
        /// advanced statistics item.
        /// </summary>
        private MenuItemViewModel _wrapItemViewModel;

        private bool _statisticsSlaSettingsOverride;
        /// <summary>
        /// Set to true whenever the advanced statistics view reports an update, including updates
        /// in which nothing changed.
        /// </summary>
        public bool StatisticsSlaSettingsOverride
        {
            get => _statisticsSlaSettingsOverride;
            set
            {
                _statisticsSlaSettingsOverride = value;
                OnPropertyChanged(nameof(StatisticsSlaSettingsOverride));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the language choices. It walks every culture known to the machine and keeps those
        /// whose LCID is in a fixed set and that have their own resource set for
        /// Resources.Properties.Resources. The list holds English display names in sorted order.
        /// </summary>
        public List<string> GetAvailableLanguages()
        {
            var resourceManager = new ResourceManager(typeof(Resources.Properties.Resources));
            var availableLanguages = new List<string>();

            foreach (var culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                try
                {
                    // Cultures whose LCID is not in this fixed list are skipped before any
                    // resource lookup.
                    if (!new[] { 6, 7, 9, 10, 12, 16, 17, 19, 20, 21, 22, 29, 31, 38, 30724 }.Contains(culture.LCID))
                    {
                        continue;
                    }

                    // The call passes createIfNotExists true and tryParents false, so it returns
                    // null unless resources exist for this exact culture; fallback to a parent
                    // culture does not count. The invariant culture is excluded even when it has
                    // resources.
                    if (resourceManager.GetResourceSet(culture, true, false) == null || culture.Equals(CultureInfo.InvariantCulture))
                    {
                        continue;
                    }

                    availableLanguages.Add(culture.EnglishName);
                }
                catch (CultureNotFoundException)
                {
                    Log.Info($"{culture} is not available on the machine or is an invalid culture identifier.");
                }
            }

            // The names are sorted as plain strings, so the list is in alphabetical order by
            // English name.
            availableLanguages.Sort();

            return availableLanguages;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Installs delegates that run when an item's value is set, including during loading. A
        /// delegate that rejects its value through IsValueValid returns without storing it.
        /// Accepted values are stored by calling SetValue last, after any dependent settings have
        /// been updated.
        /// </summary>
        private void SetupModelDelegatesBeforeLoadSettings()
        {
            if (SettingInformation.ContainsKey(ENABLEAUTOMATICANSWER))
            {
                var enableAutomaticAnswer = SettingInformation[ENABLEAUTOMATICANSWER];
                enableAutomaticAnswer.SetValueDelegate = (value) =>
                {
                    if (!enableAutomaticAnswer.IsValueValid(value)) return;
                    bool isEnabled = (bool)value;

                    // With the Modern layout, the UCC answer setting is forced to follow the
                    // general answer setting. Because this happens before the check below, that
                    // check then sees the mirrored value.
                    if (((SnapperLayoutType)SettingInformation[SNAPPERLAYOUT].Value) == SnapperLayoutType.Modern)
                    {
                        SettingInformation[ENABLEAUTOMATICUCCANSWER].Value = isEnabled;
                    }

                    // Restore-active-window is cleared and disabled only when both answer flags
                    // are off. For example, answer off with UCC answer on keeps it enabled.
                    if (!isEnabled && !SettingInformation[ENABLEAUTOMATICUCCANSWER].GetConvertedValue<bool>())
                    {
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].Value = false;
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].IsEnabled = false;
                    }
                    else
                    {
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].IsEnabled = true;
                    }

                    enableAutomaticAnswer.SetValue(isEnabled);
                };
            }

            if (SettingInformation.ContainsKey(ENABLEAUTOMATICUCCANSWER))
            {
                var enableAutomaticUccAnswer = SettingInformation[ENABLEAUTOMATICUCCANSWER];
                enableAutomaticUccAnswer.SetValueDelegate = (value) =>
                {
                    if (!enableAutomaticUccAnswer.IsValueValid(value)) return;
                    bool isUccEnabled = (bool)value;

                    // Mirror of the rule above seen from the UCC side: restore-active-window stays
                    // enabled while either answer flag is on.
                    if (!isUccEnabled && !SettingInformation[ENABLEAUTOMATICANSWER].GetConvertedValue<bool>())
                    {
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].Value = false;
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].IsEnabled = false;
                    }
                    else
                    {
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].IsEnabled = true;
                    }

                    enableAutomaticUccAnswer.SetValue(isUccEnabled);
                };
            }

            if (SettingInformation.ContainsKey(SHOWWRAPUPMENUBUTTON))
            {
                var showWrapupMenuButton = SettingInformation[SHOWWRAPUPMENUBUTTON];
                showWrapupMenuButton.SetValueDelegate = (value) =>
                {
                    if (!showWrapupMenuButton.IsValueValid(value)) return;
                    bool isWrapupMenuButtonVisible = (bool)value;

                    if (_mainViewModel != null)
                    {
                        // Only do this as required here to avoid other bugs.
                        if (_wrapItemViewModel == null)
                        {
                            _wrapItemViewModel = _mainViewModel.MainMenu.Items.Any(x => x.Title == _wrapupTitle) 
                                ? _mainViewModel.MainMenu.Items.First(x => x.Title == _wrapupTitle) 
                                : _mainViewModel.GetAddOnMenuItemWrapUp();
                        }

                        if (isWrapupMenuButtonVisible && !_mainViewModel.MainMenu.Items.Any(x => x.Title == _wrapupTitle))
                        {
                            // The wrap-up entry is inserted at position 3 and removed from
                            // position 3. Both actions run only when the title test shows that a
                            // change is needed, so repeated calls with the same value leave the
                            // menu alone.
                            _mainViewModel.MainMenu.Items.Insert(3, _wrapItemViewModel);
                        }
                        else if (!isWrapupMenuButtonVisible && _mainViewModel.MainMenu.Items.Any(x => x.Title == _wrapupTitle))
                        {
                            _mainViewModel.MainMenu.Items.RemoveAt(3);
                        }
                    }

                    showWrapupMenuButton.SetValue(isWrapupMenuButtonVisible);
                };
            }

            if (SettingInformation.ContainsKey(ENABLERECORDINGCONTROL))
            {
                var enableRecordingControl = SettingInformation[ENABLERECORDINGCONTROL];
                enableRecordingControl.SetValueDelegate = (value) =>
                {
                    if (!enableRecordingControl.IsValueValid(value)) return;
                    var isEnableRecordingControl = (bool)value;
                    // The dashboard is null while values load in the constructor, so in that case
                    // only the stored value changes.
                    if (_dashboardViewModel != null)
                    {
                        _dashboardViewModel.EnableRecordingControl = isEnableRecordingControl;
                    }

                    enableRecordingControl.SetValue(isEnableRecordingControl);
                };
            }

            if (SettingInformation.ContainsKey(ATTACHEDTOCLIENT))
            {
                var attachedToClient = SettingInformation[ATTACHEDTOCLIENT];
                attachedToClient.SetValueDelegate = (value) =>
                {
                    if (!attachedToClient.IsValueValid(value)) return;
                    var isAttachedToClient = (bool)value;
                    // Attach-to-client and attach-to-right-side exclude each other: turning one on
                    // sets the other's Value to false. Always-on-top is enabled only while one of
                    // them is on; with both off it is disabled.
                    if (isAttachedToClient)
                    {
                        SettingInformation[ATTACHEDTORIGHTSIDE].Value = false;
                    }
                    if (isAttachedToClient || (bool)SettingInformation[ATTACHEDTORIGHTSIDE].Value)
                    {
                        SettingInformation[ALWAYSONTOP].IsEnabled = true;
                    }
                    else
                    {
                        SettingInformation[ALWAYSONTOP].IsEnabled = false;
                    }

                    attachedToClient.SetValue(isAttachedToClient);
                };
            }

            if (SettingInformation.ContainsKey(ATTACHEDTORIGHTSIDE))
            {
                var attachedToRightSide = SettingInformation[ATTACHEDTORIGHTSIDE];
                attachedToRightSide.SetValueDelegate = (value) =>
                {
                    if (!attachedToRightSide.IsValueValid(value)) return;
                    var isAttachedToRightSide = (bool) value;
                    if (isAttachedToRightSide)
                    {
                        SettingInformation[ATTACHEDTOCLIENT].Value = false;
                    }
                    // Reads the attach-to-client value after it may have just been set to false,
                    // so with right side on, always-on-top is enabled whatever attach-to-client
                    // was before.
                    if ((bool)SettingInformation[ATTACHEDTOCLIENT].Value || isAttachedToRightSide)
                    {
                        SettingInformation[ALWAYSONTOP].IsEnabled = true;
                    }
                    else
                    {
                        SettingInformation[ALWAYSONTOP].IsEnabled = false;
                    }

                    attachedToRightSide.SetValue(isAttachedToRightSide);
                };
            }

            if (SettingInformation.ContainsKey(SHOWAGENTLASTPRESENCECHANGETIMER))
            {
                var showAgentLastPresenceChangeTimer = SettingInformation[SHOWAGENTLASTPRESENCECHANGETIMER];
                // Turns a chosen display string back into the option enum by its position in the
                // options list. For example, the hours-to-seconds string has index 2. A string not
                // in the list gives index -1, which is cast as it is.
                showAgentLastPresenceChangeTimer.SetResourceStringValueDelegate = (value) =>
                {
                    int index = _allAgentLastPresenceChangeTimerOptions.IndexOf(value.ToString());
                    showAgentLastPresenceChangeTimer.SetResourceStringValue(value);
                    showAgentLastPresenceChangeTimer.Value = (LastPresenceChangeTimerOption)index;
                };
            }

            if (SettingInformation.ContainsKey(ENABLEADVANCEDSTATISTICS))
            {
                var enableAdvancedStatistics = SettingInformation[ENABLEADVANCEDSTATISTICS];
                enableAdvancedStatistics.SetValueDelegate = (value) =>
                {
                    if (!enableAdvancedStatistics.IsValueValid(value)) return;
                    var isEnableAdvancedStatistics = (bool)value;
                    if (_mainViewModel != null)
                    {
                        // Only do this as required here to avoid other bugs.
                        if (_advancedStatisticsItemViewModel == null)
                        {
                            // Uses the same caching as the wrap-up item, with the advanced
                            // statistics title. New entries are appended to the end of the main
                            // menu rather than placed at a fixed position.
                            _advancedStatisticsItemViewModel = _mainViewModel.MainMenu.Items.Any(x => x.Title == _advancedStatisticsTitle) 
                                ? _mainViewModel.MainMenu.Items.First(x => x.Title == _advancedStatisticsTitle) 
                                : _mainViewModel.GetAddOnMenuItemAdvancedStatistics();
                        }

                        if (isEnableAdvancedStatistics && !_mainViewModel.MainMenu.Items.Any(x => x.Title == _advancedStatisticsTitle))
                        {
                            _mainViewModel.MainMenu.Items.Add(_advancedStatisticsItemViewModel);
                        }
                        else if (!isEnableAdvancedStatistics && _mainViewModel.MainMenu.Items.FirstOrDefault(x => x.Title == _advancedStatisticsTitle) != null)
                        {
                            // Removal is by reference to the cached item; the title check before
                            // it confirms that an entry with that title is present.
                            _mainViewModel.MainMenu.Items.Remove(_advancedStatisticsItemViewModel);
                        }
                    }

                    enableAdvancedStatistics.SetValue(isEnableAdvancedStatistics);
                };
            }

            if (SettingInformation.ContainsKey(CLIENTTYPE))
            {
                var clientType = SettingInformation[CLIENTTYPE];
                clientType.SetValueDelegate = (value) =>
                {
                    if (!clientType.IsValueValid(value)) return;
                    var teamsClientType = (ClientType)value;
                    // Every client type other than Skype4Business turns attach-to-client and
                    // presence-to-busy off. It disables attach-to-client, hides presence-to-busy,
                    // and shows the Teams client id, identity property and restore-window fields.
                    if (teamsClientType != ClientType.Skype4Business)
                    {
                        SettingInformation[ATTACHEDTOCLIENT].Value = false;
                        SettingInformation[ENABLEPRESENCETOBUSY].Value = false;
                        SettingInformation[ATTACHEDTOCLIENT].IsEnabled = false;
                        SettingInformation[ENABLEPRESENCETOBUSY].IsVisible = false;
                        SettingInformation[TEAMSCLIENTID].IsVisible = true;
                        SettingInformation[TEAMSIDENTITYPROPERTY].IsVisible = true;
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].IsVisible = true;
                    }
                    else
                    {
                        // For Skype4Business, restore-active-window is cleared and hidden along
                        // with the Teams fields, and attach-to-client and presence-to-busy become
                        // available again.
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].Value = false;
                        SettingInformation[ATTACHEDTOCLIENT].IsEnabled = true;
                        SettingInformation[ATTACHEDTOCLIENT].IsVisible = true;
                        SettingInformation[ENABLEPRESENCETOBUSY].IsVisible = true;
                        SettingInformation[TEAMSCLIENTID].IsVisible = false;
                        SettingInformation[TEAMSIDENTITYPROPERTY].IsVisible = false;
                        SettingInformation[DISABLERESTOREACTIVEWINDOW].IsVisible = false;
                    }

                    clientType.SetValue(teamsClientType);
                };
                clientType.SetResourceStringValueDelegate = (value) =>
                {
                    // Maps the chosen display string to a ClientType by its index in the client
                    // type list. The second entry, for example, becomes ClientType value 1.
                    // Assigning Value then runs the visibility rules above.
                    int index = _allClientTypes.IndexOf(value.ToString());
                    clientType.SetResourceStringValue(value);
                    clientType.Value = (ClientType) index;
                };
            }

            if (SettingInformation.ContainsKey(TEAMSIDENTITYPROPERTY))
            {
                var teamsIdentityProperty = SettingInformation[TEAMSIDENTITYPROPERTY];
                teamsIdentityProperty.SetResourceStringValueDelegate = (value) =>
                {
                    int index = _teamsIdentityProperties.IndexOf(value.ToString());
                    teamsIdentityProperty.SetResourceStringValue(value);
                    teamsIdentityProperty.Value = (TeamsIdentityProperty)index;
                };
            }
        }

        /// <summary>
        /// These delegates are installed only after loading. A stored configuration with the toggle
        /// on and an empty URL therefore loads without a notification and without being forced off.
        /// </summary>
        private void SetupModelDelegatesAfterLoadSettings()
        {
            if (SettingInformation.ContainsKey(FEATURETOGGLEACCESSCONTROL))
            {
                var ftAccessControl = SettingInformation[FEATURETOGGLEACCESSCONTROL];
                ftAccessControl.SetValueDelegate = (value) =>
                {
                    if (!ftAccessControl.IsValueValid(value)) return;
                    var isEnabled = (bool)value;

                    // Check if the url is empty as well before setting the ftAC setting. If the
                    // url is empty then we show error notification and not set setting.
                    if (isEnabled && string.IsNullOrEmpty(SettingInformation[FEATURETOGGLEACCESSCONTROLURL].GetConvertedValue<string>()))
                    {
                        var notification = new HeaderNotificationMessage(NotificationType.error,
                            Resources.Properties.Resources.Service_Security_SettingMissing);
                        WeakReferenceMessenger.Default.Send(notification);
                        ftAccessControl.SetValue(false);
                    }
                    else
                    {
                        ftAccessControl.SetValue(isEnabled);
                    }
                };
            }

            if (SettingInformation.ContainsKey(FEATURETOGGLEACCESSCONTROLURL))
            {
                var ftAccessControlUrl = SettingInformation[FEATURETOGGLEACCESSCONTROLURL];
                ftAccessControlUrl.SetValueDelegate = (value) =>
                {
                    var url = (string)value;
                    // The cast runs before validation, so a non-string value would throw
                    // InvalidCastException here instead of being rejected by IsValueValid.
                    if (!ftAccessControlUrl.IsValueValid(value)) return;

                    // Check if the ftAC setting is enabled as well before setting the url. If
                    // ftAC setting is enabled and url is empty then we show error notification
                    // and not set setting.
                    if (SettingInformation[FEATURETOGGLEACCESSCONTROL].GetConvertedValue<bool>() &&
                        string.IsNullOrEmpty(url))
                    {
                        var notification = new HeaderNotificationMessage(NotificationType.error,
                            Resources.Properties.Resources.Service_Security_SettingMissing);
                        WeakReferenceMessenger.Default.Send(notification);
                    }
                    else
                    {
                        ftAccessControlUrl.SetValue((string)value);
                    }
                };
            }
        }

        /// <summary>
        /// Handles property changes from every setting item, but only changes to Value are saved;
        /// changes such as IsEnabled or IsVisible are ignored. After saving, items flagged as
        /// needing a restart also send an error-level header notification asking for one.
        /// </summary>
        private void OnPropertyChanged( object sender, PropertyChangedEventArgs args )
        {
            if (sender is SettingItemViewModel settingItemView)
            {
                if (args.PropertyName != nameof(settingItemView.Value)) return;
                ConfigurationModuleHelper.SaveSetting( this, settingItemView );

                if (settingItemView.IsRestartNecessary)
                {
                    var notification = new HeaderNotificationMessage(NotificationType.error, Resources.Properties.Resources.Application_RestartSnapper);
                    WeakReferenceMessenger.Default.Send(notification);
                }
            }
        }
        /// <summary>
        /// Saves the whole item for the given key whenever its collection changes, since adding or
        /// removing items does not raise a Value change.
        /// </summary>
        private void OnCollectionChanged( string settingName )
        {
            ConfigurationModuleHelper.SaveSetting( this, SettingInformation[ settingName ] );
        }

        /// <summary>
        /// The event's IsChanged and Settings arrays are read in parallel at indexes 0 to 3: quick
        /// drop, SLA1, SLA2 and the SLA formula. Only changed slots replace the current value, and
        /// the first three are parsed as integers with int.Parse, which throws on non-numeric text.
        /// </summary>
        private void OnAdvancedStatisticsSettingUpdated(object sender, EventArgs.AdvancedStatisticsSettingsUpdatedEventArgs args)
        {
            StatisticsSlaSettingsOverride = true;

            // When no slot changed, no item is touched. The override flag has already been set,
            // though.
            if (args.IsChanged.All(x => !x))
            {
                return;
            }

            // For example, IsChanged of false, true, false, false with Settings[1] of "80" sets
            // SLA1 to 80. Each other item is assigned its own current value again.
            SettingInformation[QUICKDROPVALUE].Value = args.IsChanged[0] ? int.Parse(args.Settings[0]) : SettingInformation[QUICKDROPVALUE].Value;
            SettingInformation[SLA1].Value = args.IsChanged[1] ? int.Parse(args.Settings[1]) : SettingInformation[SLA1].Value;
            SettingInformation[SLA2].Value = args.IsChanged[2] ? int.Parse(args.Settings[2]) : SettingInformation[SLA2].Value;
            SettingInformation[SLAFORMULA].Value = args.IsChanged[3] ? args.Settings[3] : SettingInformation[SLAFORMULA].Value;
        }
        #endregion

        #region Constants

        /// <summary>
        /// These strings serve as the SettingInformation keys and become each item's Name in the
        /// constructor loop, so changing one changes the name the setting is saved under.
        /// </summary>
        private const string ENABLEAUTOMATICANSWER = "EnableAutomaticAnswer";

        private const string ENABLEAUTOMATICUCCANSWER = "EnableAutomaticUccAnswer";

        private const string DISABLERESTOREACTIVEWINDOW = "DisableRestoreActiveWindow";

        private const string AUTOMATICANSWERINTERVAL = "AutomaticAnswerInterval";

        private const string ENABLEPRESENCETOBUSY = "EnablePresenceToBusy";

        private const string SHOWWRAPUPMENUBUTTON = "ShowWrapupMenuButton";

        private const string WRAPUPINCREASEINTERVAL = "WrapupIncreaseInterval";

        private const string QUICKDROPVALUE = "QuickDropValue";

        private const string SLA1 = "SLA1";

        private const string SLA2 = "SLA2";

        private const string SLAFORMULA = "SlaFormula";

        private const string STATISTICSWAITTIME = "StatisticsWaitTime";

        private const string ENABLERECORDINGCONTROL = "EnableRecordingControl";

        private const string ENABLEDESKTOPNOTIFICATIONS = "EnableDesktopNotifications";

        private const string SKIPCONFIRMCLICKTODIAL = "SkipConfirmClickToDial";

        private const string DIALCOUNTRYCODE = "DialCountryCode";

        private const string DIALOGUEFILTER = "DialogueFilter";

        private const string AGENTSKILLFILTER = "AgentSkillFilter";

        private const string AGENTOWNSKILLFILTER = "AgentOwnSkillFilter";

        private const string SHOWAGENTUCCPRESENCE = "ShowAgentUccPresence";

        private const string SHOWAGENTLASTPRESENCECHANGETIMER = "ShowAgentLastPresenceChangeTimer";

        private const string ENABLEADVANCEDSTATISTICS = "EnableAdvancedStatistics";

        private const string CLIENTTYPE = "ClientType";

        private const string TEAMSIDENTITYPROPERTY = "TeamsIdentityProperty";

        private const string TEAMSCLIENTID = "TeamsClientId";

        private const string FEATURETOGGLEACCESSCONTROL = "FeatureToggleAccessControl";

        private const string FEATURETOGGLEACCESSCONTROLURL = "FeatureToggleAccessControlUrl";

        private const string STAYSOPEN = "StaysOpen";

        private const string SNAPPERLAYOUT = "SnapperLayout";

        private const string ALWAYSONTOP = "AlwaysOnTop";

        private const string ATTACHEDTOCLIENT = "AttachedToClient";

        private const string ATTACHEDTORIGHTSIDE = "AttachedToRightSide";

        private const string MENULAYOUT = "MenuLayout";

        private const string LANGUAGE = "Language";

        #endregion
    }
}
