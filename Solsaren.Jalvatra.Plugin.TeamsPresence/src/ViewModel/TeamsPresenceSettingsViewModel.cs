/*
 * Backs the Teams presence settings view: it offers every retrieval type for selection, along with
 * the chosen type and polling interval, and writes each change straight into the configuration
 * module with a commit. Initialize must run before any setter or Enabled/Visible getter, because
 * they all dereference _configModule, which is null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Plugin.TeamsPresence.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence.ViewModel
{
    public class TeamsPresenceSettingsViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new(nameof(TeamsPresenceSettingsViewModel));
        private List<TeamsPresenceRetrievalType> _allRetrievalTypes;
        private ConfigModule? _configModule;
        private TeamsPresenceRetrievalType _selectedRetrievalType;
        private int _presenceInterval;

        public TeamsPresenceSettingsViewModel()
        {
            _log.Debug("ctor");
            // GetValues lists the values in declared order, so the list is Auto, Sdk, Graph.
            AllRetrievalTypes = System.Enum.GetValues(typeof(TeamsPresenceRetrievalType)).Cast<TeamsPresenceRetrievalType>().ToList();
        }

        public List<TeamsPresenceRetrievalType> AllRetrievalTypes
        {
            get => _allRetrievalTypes;
            set
            {
                _allRetrievalTypes = value;
                OnPropertyChanged(nameof(AllRetrievalTypes));
            }
        }
        /// <summary>
        /// Every assignment, even of the same value, writes the enum name into configuration and
        /// commits it.
        /// </summary>
        public TeamsPresenceRetrievalType SelectedRetrievalType
        {
            get => _selectedRetrievalType;
            set
            {
                _selectedRetrievalType = value;
                _configModule!.Value(Plugin.TEAMSPRESENCERETRIEVALTYPE).Value = _selectedRetrievalType.ToString();
                _configModule.Commit();
                OnPropertyChanged(nameof(SelectedRetrievalType));
            }
        }
        /// <summary>
        /// Computed from configuration on each read; no change notification is raised for these.
        /// </summary>
        public bool SelectedRetrievalTypeEnabled => _configModule!.Value(Plugin.TEAMSPRESENCERETRIEVALTYPE).Enabled;
        public bool SelectedRetrievalTypeVisible => _configModule!.Value(Plugin.TEAMSPRESENCERETRIEVALTYPE).Visible;
        public int PresenceInterval
        {
            get => _presenceInterval;
            set
            {
                _presenceInterval = value;
                _configModule!.Value(Plugin.PRESENCEINTERVAL).Value = _presenceInterval.ToString();
                _configModule.Commit();
                OnPropertyChanged(nameof(PresenceInterval));
            }
        }
        public bool PresenceIntervalEnabled => _configModule!.Value(Plugin.PRESENCEINTERVAL).Enabled;
        public bool PresenceIntervalVisible => _configModule!.Value(Plugin.PRESENCEINTERVAL).Visible;

        /// <summary>
        /// Loading goes through the setters, so the stored values are written back and committed. A
        /// stored 2 parses to Graph and is saved as Graph; unknown text makes Enum.Parse throw.
        /// </summary>
        public void Initialize(ConfigModule configModule)
        {
            _log.Debug(nameof(Initialize));
            _configModule = configModule ?? throw new ArgumentNullException(nameof(configModule));
            SelectedRetrievalType = (TeamsPresenceRetrievalType)System.Enum.Parse(typeof(TeamsPresenceRetrievalType), _configModule!.Value(Plugin.TEAMSPRESENCERETRIEVALTYPE).Value);
            // An unparsable interval, such as abc, becomes 0 and is committed as 0.
            int.TryParse(_configModule!.Value(Plugin.PRESENCEINTERVAL).Value, out var presenceInterval);
            PresenceInterval = presenceInterval;
        }
    }
}
