/*
 * Builds the V8 tab list from the shared SettingsOverviewViewModel, which must already be
 * initialized, because each First call throws if its tab is missing. It copies the tabs, inserts a
 * Dashboard tab after General, and swaps the Ucc and screen-recording tabs in place for V8-titled
 * ones. With the base order [General, Ucc, Recording, Plugins], the result is [General, Dashboard,
 * Ucc V8, Recording V8, Plugins]. The Ucc tab keeps its view model, and the recording tab wraps
 * the existing one in RecordingSettingsViewModelV8.
 */
using System.Collections.Generic;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class SettingsOverviewViewModelV8 : ObservableRecipient
    {
        private static readonly Logger _log = new Logger(nameof(SettingsOverviewViewModelV8), isDebugEnabled: false);

        public SettingsOverviewViewModelV8()
        {
            _log.Debug("ctor");

            Tabs = new List<SettingsTabViewModel>();
        }

        /// <summary>
        /// Each access asks Ioc.Default again.
        /// </summary>
        public SettingsOverviewViewModel Model => Ioc.Default.GetRequiredService<SettingsOverviewViewModel>();
        public List<SettingsTabViewModel> Tabs { get; private set; }

        public bool OpenAddUccTab { get; set; }

        public void Initialize()
        {
            // A separate list, so these inserts leave Model.Tabs unchanged and Model.LoadUccData
            // still finds Ucc at index 1.
            var tabs = Model.Tabs.ToList();
            Tabs.AddRange(tabs);

            // get the viewmodel
            var generalViewModel = (GeneralSettingsViewModel)Tabs.First(x => x.ViewModel is GeneralSettingsViewModel).ViewModel;

            // Inject the dashboard settings
            var dashboardTab = new SettingsTabViewModel(
                Resources.Properties.Resources.ResourceManager.GetString("Settings_GeneralDashboardTitleV8", Thread.CurrentThread.CurrentUICulture),
                new DashboardSettingsViewModelV8(generalViewModel)
            );
            Tabs.Insert(1, dashboardTab);

            // Ucc
            var uccTab = Tabs.First(x => x.ViewModel is UccSettingsViewModel);
            int uccTabIndex = Tabs.IndexOf(uccTab);
            // Header is read-only, so retitling needs a new tab object; removing and inserting at
            // the same index keeps its position.
            Tabs.RemoveAt(uccTabIndex);
            uccTab = new SettingsTabViewModel(
                Resources.Properties.Resources.ResourceManager.GetString("Settings_UccTitleV8", Thread.CurrentThread.CurrentUICulture),
                uccTab.ViewModel
            );
            Tabs.Insert(uccTabIndex, uccTab);

            // Screen Recording
            var recordingTab = Tabs.First(x => x.ViewModel is ScreenRecordingSettingsViewModel);
            int recordingTabIndex = Tabs.IndexOf(recordingTab);
            Tabs.RemoveAt(recordingTabIndex);
            var viewmodel = (ScreenRecordingSettingsViewModel)recordingTab.ViewModel;
            // Wraps the same ScreenRecordingSettingsViewModel, so both pages share setting items
            // and save handlers.
            recordingTab = new SettingsTabViewModel(
                Resources.Properties.Resources.ResourceManager.GetString("Settings_ScreenRecordingTitleV8", Thread.CurrentThread.CurrentUICulture),
                new RecordingSettingsViewModelV8(viewmodel, generalViewModel)
            );
            Tabs.Insert(recordingTabIndex, recordingTab);
        }
    }
}
