/*
 * Builds the screen-recording settings page as a dictionary of typed SettingItemViewModel entries,
 * keyed by setting name, backed by the ScreenRecordingModule configuration group. The constructor
 * runs in a set order: it creates the items, builds the screen list, installs custom setters,
 * loads from config, and only then subscribes the save handler, so changes raised during loading
 * are not written back. After that, every "Value" change on an item is saved at once. Custom
 * setters encrypt the SharePoint password and show or hide dependent fields. The screen selection
 * is kept non-empty and reconciled with the connected monitors whenever display settings change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Win32;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;
using Screen = System.Windows.Forms.Screen;
using Thread = System.Threading.Thread;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class ScreenRecordingSettingsViewModel : ObservableRecipient, ISettingPage
    {
        /// <summary>
        /// Keys of SettingInformation; the constructor also copies each key into its item's Name.
        /// </summary>
        private const string ENABLEINCOMINGRECORDING = "EnableIncomingRecording";
        private const string ENABLEOUTGOINGRECORDING = "EnableOutgoingRecording";
        private const string LOCALSAVEPATH = "LocalSavePath";
        private const string SCREENRECORDINGLOCATION = "ScreenRecordingLocation";
        private const string SHAREPOINTLOCATION = "SharePointLocation";
        private const string SHAREPOINTURL = "SharePointUrl";
        private const string SHAREPOINTUSERNAME = "SharePointUsername";
        private const string SHAREPOINTPASSWORD = "SharePointPassword";
        private const string ENABLEPREFIXFILTER = "EnablePrefixFilter";
        private const string PREFIX = "Prefix";
        private const string ENABLECALLPROPERTYSERVICE = "EnableCallPropertyService";
        private const string SCREENSELECTION = "ScreenSelection";
        private static readonly ILog _log = LogManager.GetLogger(nameof(ScreenRecordingSettingsViewModel));
        /// <summary>
        /// False until the password setter has run once with a value; the first distinct value is
        /// stored as given, and later ones go through Encryption.Encrypt.
        /// </summary>
        private bool _sharePointPasswordInit;
        /// <summary>
        /// Localized label that stands for the primary monitor in both screen lists; entries equal
        /// to it (case-insensitive) are never removed on a display change.
        /// </summary>
        private readonly string _primaryMonitor = Resources.Properties.Resources.ResourceManager.GetString("ScreenRecorder_PrimaryMonitor", Thread.CurrentThread.CurrentUICulture);
        /// <summary>
        /// Device name of the primary screen, updated in OnDisplaySettingsChanged when a different
        /// screen becomes primary.
        /// </summary>
        private string _primaryMonitorDeviceName;
        private ObservableCollection<string> _allScreenTypes;

        public ScreenRecordingSettingsViewModel()
        {
            // GetRequiredService throws if no IConfigurationService is registered.
            var configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();
            Config = configurationService.ScreenRecordingModule;

            SaveLocationList = System.Enum.GetValues(typeof(SaveLocation)).Cast<SaveLocation>().ToList();
            SharePointLocationList = System.Enum.GetValues(typeof(SharePointLocation)).Cast<SharePointLocation>().ToList();
            // Each item is typed, and its constructor creates a default value where it can: the
            // bools start false, and SCREENSELECTION starts as an empty collection instead of
            // null; string items start null.
            SettingInformation = new Dictionary<string, SettingItemViewModel>
            {
                { ENABLEINCOMINGRECORDING, new SettingItemViewModel(typeof(bool)) },
                { ENABLEOUTGOINGRECORDING, new SettingItemViewModel(typeof(bool)) },
                { LOCALSAVEPATH, new SettingItemViewModel(typeof(string)) },
                { SCREENRECORDINGLOCATION, new SettingItemViewModel(typeof(SaveLocation)) },
                { SHAREPOINTLOCATION, new SettingItemViewModel(typeof(SharePointLocation)) },
                { SHAREPOINTURL, new SettingItemViewModel(typeof(string)) },
                { SHAREPOINTUSERNAME, new SettingItemViewModel(typeof(string)) },
                { SHAREPOINTPASSWORD, new SettingItemViewModel(typeof(string)) },
                { ENABLEPREFIXFILTER, new SettingItemViewModel(typeof(bool)) },
                { PREFIX, new SettingItemViewModel(typeof(string)) },
                { ENABLECALLPROPERTYSERVICE, new SettingItemViewModel(typeof(bool)) },
                { SCREENSELECTION, new SettingItemViewModel(typeof(ObservableCollection<string>)) }
            };

            _primaryMonitorDeviceName = Screen.PrimaryScreen.DeviceName;
            // The list always starts with the primary label, followed by each non-primary device
            // name; with three monitors it holds the label plus two device names.
            _allScreenTypes = new ObservableCollection<string> { _primaryMonitor };
            foreach (var screen in Screen.AllScreens.Where(x => !x.Primary))
            {
                _allScreenTypes.Add(screen.DeviceName);
            }

            // Installed before loading, so any value the loader assigns through Value already
            // passes through these setters.
            SetupModelDelegates();
            ConfigurationModuleHelper.LoadSettingsFromConfig(this);

            // The handler is attached to this collection instance; a different collection assigned
            // later through Value would not carry it.
            var selectedScreens = SettingInformation[SCREENSELECTION].GetConvertedValue<ObservableCollection<string>>();
            selectedScreens.CollectionChanged += OnCollectionChanged;

            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;

            foreach (var item in SettingInformation)
            {
                item.Value.Name = item.Key;
                // From here on, every "Value" change on an item triggers a save in
                // OnPropertyChanged.
                item.Value.PropertyChanged += OnPropertyChanged;
            }
            if (!selectedScreens.Any())
            {
                // The handler is already attached, so this Add runs OnCollectionChanged, which
                // saves the default selection.
                selectedScreens.Add(_allScreenTypes.First());
            }
        }

        public Dictionary<string, SettingItemViewModel> SettingInformation { get; }

        public ConfigurableGroup Config { get; }

        public List<SaveLocation> SaveLocationList { get; set; }

        public List<SharePointLocation> SharePointLocationList { get; set; }

        public ObservableCollection<string> AllScreensTypes
        {
            get => _allScreenTypes;
            set
            {
                _allScreenTypes = value;
                OnPropertyChanged("AllScreensTypes");
            }
        }

        /// <summary>
        /// Replaces the default SetValueDelegate of three items; each closure captures its own item
        /// and ends by calling SetValue itself, which raises "Value" and so triggers a save.
        /// </summary>
        private void SetupModelDelegates()
        {
            if (SettingInformation.ContainsKey(SHAREPOINTPASSWORD))
            {
                var sharePointPassword = SettingInformation[SHAREPOINTPASSWORD];
                sharePointPassword.SetValueDelegate = value =>
                {
                    if (!sharePointPassword.IsValueValid(value)) return;

                    var convertedValue = (string)value;
                    // Null, empty, or the currently stored (possibly encrypted) text leaves the
                    // stored value unchanged but ends the init phase. For example, "" followed by
                    // "abc" stores Encrypt("abc"), while "abc" as the first call stores "abc" as
                    // given.
                    if (string.IsNullOrEmpty(convertedValue)
                        || (!string.IsNullOrEmpty(convertedValue)
                        && convertedValue == sharePointPassword.GetConvertedValue<string>()))
                    {
                        _sharePointPasswordInit = true;
                        return;
                    }

                    if (_sharePointPasswordInit)
                    {
                        sharePointPassword.SetValue(Encryption.Encrypt(convertedValue));
                    }
                    else
                    {
                        sharePointPassword.SetValue(convertedValue);
                        _sharePointPasswordInit = true;
                    }
                };
            }

            if (SettingInformation.ContainsKey(SCREENRECORDINGLOCATION))
            {
                var screenRecordingLocation = SettingInformation[SCREENRECORDINGLOCATION];
                screenRecordingLocation.SetValueDelegate = value =>
                {
                    if (!screenRecordingLocation.IsValueValid(value)) return;
                    var save = (SaveLocation)value;
                    // Only SaveLocation.SharePoint shows the five SharePoint-related fields;
                    // visibility is set before SetValue, so it is already correct when the save
                    // runs.
                    if (save == SaveLocation.SharePoint)
                    {
                        SettingInformation[SHAREPOINTLOCATION].IsVisible = true;
                        SettingInformation[SHAREPOINTURL].IsVisible = true;
                        SettingInformation[SHAREPOINTUSERNAME].IsVisible = true;
                        SettingInformation[SHAREPOINTPASSWORD].IsVisible = true;
                        SettingInformation[ENABLECALLPROPERTYSERVICE].IsVisible = true;
                    }
                    else
                    {
                        SettingInformation[SHAREPOINTLOCATION].IsVisible = false;
                        SettingInformation[SHAREPOINTURL].IsVisible = false;
                        SettingInformation[SHAREPOINTUSERNAME].IsVisible = false;
                        SettingInformation[SHAREPOINTPASSWORD].IsVisible = false;
                        SettingInformation[ENABLECALLPROPERTYSERVICE].IsVisible = false;
                    }
                    screenRecordingLocation.SetValue(save);
                };
            }

            if (SettingInformation.ContainsKey(ENABLEPREFIXFILTER))
            {
                var enablePrefixFilter = SettingInformation[ENABLEPREFIXFILTER];
                enablePrefixFilter.SetValueDelegate = value =>
                {
                    // This cast runs without IsValueValid, so a null or non-bool value throws here
                    // instead of being ignored.
                    var convertedValue = (bool)value;
                    SettingInformation[PREFIX].IsVisible = convertedValue;
                    enablePrefixFilter.SetValue(convertedValue);
                };
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (sender is not SettingItemViewModel model)
            {
                return;
            }

            // Filters out the IsUserVisible, IsUserEnabled and IntValue notifications, so each
            // SetValue saves only once.
            if (args.PropertyName != "Value")
            {
                return;
            }

            ConfigurationModuleHelper.SaveSetting(this, model);
        }

        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var screens = SettingInformation[SCREENSELECTION].GetConvertedValue<ObservableCollection<string>>();

            // Detached while the handler edits the collection, so its own Add and Remove calls do
            // not re-enter it.
            screens.CollectionChanged -= OnCollectionChanged;

            if (!screens.Any())
            {
                // An emptied selection falls back to the first list entry, the primary monitor
                // label.
                screens.Add(AllScreensTypes.First());
            }
            else
            {
                // Remove drops one occurrence per duplicated name; for example, [A, B, A] becomes
                // [B, A].
                var duplicates = screens
                    .GroupBy(x => x)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key).ToList();

                foreach (var duplicate in duplicates)
                {
                    screens.Remove(duplicate);
                }
            }

            screens.CollectionChanged += OnCollectionChanged;
            // Saves on every change, including changes the handler made itself.
            ConfigurationModuleHelper.SaveSetting(this, SettingInformation[SCREENSELECTION]);
        }

        /// <summary>
        /// Reconciles both screen lists with Screen.AllScreens: it adds newly connected non-primary
        /// screens, swaps names when the primary changes, and then drops device names that are no
        /// longer connected.
        /// </summary>
        private void OnDisplaySettingsChanged(object sender, System.EventArgs e)
        {
            var selectedScreensSetting = SettingInformation[SCREENSELECTION];
            var selectedScreens = (ObservableCollection<string>)selectedScreensSetting.Value;

            foreach (Screen screen in Screen.AllScreens)
            {
                if (!AllScreensTypes.Contains(screen.DeviceName) && !screen.Primary)
                {
                    AllScreensTypes.Add(screen.DeviceName);
                }

                // Handles the case where a selected screen has become primary. Contains here is a
                // substring test on the stored device name.
                if (screen.Primary && !_primaryMonitorDeviceName.Contains(screen.DeviceName) && selectedScreens.Contains(screen.DeviceName))
                {
                    var oldPrimary = _primaryMonitorDeviceName;
                    _primaryMonitorDeviceName = screen.DeviceName;

                    var oldPrimaryIndex = selectedScreens.IndexOf(screen.DeviceName);
                    // oldPrimaryIndex is the position of the new primary's name in the selection;
                    // that slot gets the previous primary's name. The new primary is then removed
                    // from AllScreensTypes, because the label already stands for it.
                    selectedScreens[oldPrimaryIndex] = oldPrimary;

                    if (AllScreensTypes.Contains(screen.DeviceName))
                    {
                        AllScreensTypes.Remove(screen.DeviceName);
                    }
                }

                // The type check passes, so this runs SetValue and a save once per connected
                // screen.
                selectedScreensSetting.Value = selectedScreens;
            }

            // ToList takes a snapshot so that removing from AllScreensTypes does not break the
            // enumeration.
            foreach (var screen in AllScreensTypes.Where(x => !x.Equals(_primaryMonitor, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                if (!Screen.AllScreens.Select(x => x.DeviceName).Contains(screen))
                {
                    AllScreensTypes.Remove(screen);
                }
            }

            var screensToRemove = new List<string>();
            foreach (var screen in selectedScreens.Where(x => !x.Equals(_primaryMonitor, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                if (!Screen.AllScreens.Select(x => x.DeviceName).Contains(screen))
                {
                    screensToRemove.Add(screen);
                }
            }
            selectedScreens.RemoveRange(screensToRemove);
        }
    }
}
