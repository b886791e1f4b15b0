/*
 * Builds the shared tab list of the settings window. The constructor resolves the configuration
 * service and the plugin manager from Ioc.Default. Initialize then appends the General, Ucc,
 * screen-recording and Plugins tabs in that order, and LoadUccData depends on that order. Plugins
 * already loaded are added at once, and later ones arrive through the PluginLoaded event, all into
 * one PluginSettingsViewModel. SettingsOverviewViewModelV8 copies these tabs to build its own
 * list.
 */
using System.Collections.Generic;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Client.Core.Interface;
using Solsaren.Jalvatra.Snapper.Model;

// ReSharper disable once CheckNamespace
namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class SettingsOverviewViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger(nameof(SettingsOverviewViewModel), isDebugEnabled: false);
        private readonly PluginSettingsViewModel _pluginSettingsViewModel;

        private IConfigurationService _configurationService;
        private IPlugin _pluginManager;

        public SettingsOverviewViewModel()
        {
            _log.Debug("ctor");

            Tabs = new List<SettingsTabViewModel>();
            _pluginSettingsViewModel = new PluginSettingsViewModel();
            _configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();
            _pluginManager = Ioc.Default.GetRequiredService<IPlugin>();
        }

        public List<SettingsTabViewModel> Tabs { get; private set; }

        /// <summary>
        /// Calling this twice appends a second set of tabs and subscribes to PluginLoaded again.
        /// </summary>
        public void Initialize()
        {
            SetGeneralTab();
            SetUccTab();
            SetRecordingTab();
            SetPluginsTab();
        }

        /// <summary>
        /// Index 1 is the Ucc tab only after Initialize and only while the tab order stays as
        /// written; otherwise this throws.
        /// </summary>
        public void LoadUccData()
        {
            ((UccSettingsViewModel)Tabs[1].ViewModel).LoadUccData();
        }

        private void SetGeneralTab()
        {
            var generalTab = new SettingsTabViewModel(
                GetHeader("Settings_GeneralTitle"),
                new GeneralSettingsViewModel());
            Tabs.Add(generalTab);
        }

        private void SetUccTab()
        {
            var uccTab = new SettingsTabViewModel(
                GetHeader("Settings_UccTitle"),
                new UccSettingsViewModel());
            Tabs.Add(uccTab);
        }

        private void SetRecordingTab()
        {
            var recordingTab = new SettingsTabViewModel(
                GetHeader("Settings_ScreenRecordingTitle"),
                new ScreenRecordingSettingsViewModel());
            Tabs.Add(recordingTab);
        }

        private void SetPluginsTab()
        {
            // Subscribed before the loop, so plugins loaded after this call are added as well.
            _pluginManager.PluginLoaded += OnPluginLoaded;

            var pluginsTab = new SettingsTabViewModel(GetHeader("Settings_PluginsTitle"), _pluginSettingsViewModel);
            foreach (var plugin in _pluginManager.Plugins)
            {
                AddPlugin(plugin);
            }

            Tabs.Add(pluginsTab);
        }

        private string GetHeader(string key)
        {
            // ResourceManager.GetString returns null for a missing key, which leaves the header
            // empty.
            return Resources.Properties.Resources.ResourceManager.GetString(key, Thread.CurrentThread.CurrentUICulture);
        }

        private void OnPluginLoaded(object sender, Client.Core.Interface.PluginEventArgs e)
        {
            AddPlugin(e.Plugin);
        }

        private void AddPlugin(Client.Core.Generic.Plugin.Plugin plugin)
        {
            // Throws InvalidCastException if the plugin object does not implement
            // ISolsarenClientPluginSettings.
            var settings = (Client.SDK.ISolsarenClientPluginSettings)plugin.SolsarenClientPlugin;
            var pluginModel = new PluginModel(plugin.PluginInfo)
            {
                UserControl = settings.SettingsControl,
                UserControlV8 = settings.SettingsControlV8 ?? settings.SettingsControl
            };
            _pluginSettingsViewModel.Plugins.Add(pluginModel);
        }
    }
}
