/*
 * Holds the plugin entries shown on the plugins settings tab; SettingsOverviewViewModel adds one
 * PluginModel per loaded plugin to this collection.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Snapper.Model;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class PluginSettingsViewModel : ObservableRecipient
    {
        private ObservableCollection<PluginModel> _plugins;

        public PluginSettingsViewModel()
        {
            _plugins = new ObservableCollection<PluginModel>();
        }

        public ObservableCollection<PluginModel> Plugins
        {
            get => _plugins;
            set
            {
                _plugins = value;
                // Only needed when the whole collection is swapped; adds and removes on the
                // existing collection notify through ObservableCollection itself.
                OnPropertyChanged("Plugins");
            }
        }
    }
}
