/*
 * Serves the V8 screen-recording page by forwarding to an existing
 * ScreenRecordingSettingsViewModel and GeneralSettingsViewModel rather than holding settings of
 * its own. Its dictionaries and lists are the wrapped models' own objects, so the V8 page and the
 * original page edit the same SettingItemViewModel instances. A change made here is saved by the
 * wrapped model's handlers, not by this class. The one action of its own is the folder browser
 * command, which writes the chosen folder into the LocalSavePath entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Thread = System.Threading.Thread;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class RecordingSettingsViewModelV8 : ObservableRecipient
    {
        /// <summary>
        /// Must equal the LocalSavePath key in ScreenRecordingSettingsViewModel.SettingInformation;
        /// a mismatch throws KeyNotFoundException, which the catch below logs.
        /// </summary>
        private const string LOCALSAVEPATH = "LocalSavePath";

        private static readonly Logger _log = new Logger(nameof(RecordingSettingsViewModelV8), isDebugEnabled: false);

        public RecordingSettingsViewModelV8(ScreenRecordingSettingsViewModel viewModel, GeneralSettingsViewModel generalViewModel)
        {
            ViewModel = viewModel;
            GeneralViewModel = generalViewModel;

            OpenFolderBrowserDialogCommand = new RelayCommand(OpenFolderBrowserDialogAction);
        }

        public Dictionary<string, SettingItemViewModel> SettingInformation => ViewModel.SettingInformation;

        public Dictionary<string, SettingItemViewModel> GeneralSettingInformation => GeneralViewModel.SettingInformation;

        public ICommand OpenFolderBrowserDialogCommand { get; }

        private ScreenRecordingSettingsViewModel ViewModel { get; }

        private GeneralSettingsViewModel GeneralViewModel { get; }

        public List<SaveLocation> SaveLocationList => ViewModel.SaveLocationList;

        public List<SharePointLocation> SharePointLocationList => ViewModel.SharePointLocationList;

        /// <summary>
        /// The setter goes through the wrapped model's setter, so the wrapped model and this
        /// wrapper both raise AllScreensTypes.
        /// </summary>
        public ObservableCollection<string> AllScreensTypes
        {
            get => ViewModel.AllScreensTypes;
            set
            {
                ViewModel.AllScreensTypes = value;
                OnPropertyChanged("AllScreensTypes");
            }
        }

        private void OpenFolderBrowserDialogAction()
        {
            try
            {
                using var folderBrowserDialog = new FolderBrowserDialog();
                folderBrowserDialog.Description = Resources.Properties.Resources.ResourceManager.GetString("Settings_ScreenLocalSavePathFolderBrowseInfo", Thread.CurrentThread.CurrentUICulture);
                folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                // Only OK writes the path; cancelling leaves the current setting untouched.
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    var selectedPath = folderBrowserDialog.SelectedPath;
                    _log.Info($"Local save path is set to: {selectedPath}");
                    // This runs the item's default SetValueDelegate: the string type check passes,
                    // SetValue raises "Value", and
                    // ScreenRecordingSettingsViewModel.OnPropertyChanged saves it through
                    // ConfigurationModuleHelper.SaveSetting.
                    SettingInformation[LOCALSAVEPATH].Value = selectedPath;
                }
            }
            catch (System.Exception e)
            {
                // Any failure, from the dialog or the lookup, is logged and swallowed, so the
                // command never throws into the UI.
                _log.Error(e);
            }
        }
    }
}
