/*
 * Keeps the dashboard's agent presence counters, a total plus available, busy, away and offline
 * counts, each shown with a title and two brushes. Counts come from AgentService for the one
 * IUccManager currently configured. They are recomputed when the service reports a change for that
 * manager's name, when a hub timeout reports the Dashboard or None state, or when the
 * ShowAgentUccPresence setting changes value. Initialize and ConfigureUcc may run in either order,
 * and whichever runs second loads the first counts. Removing the manager or an Agent or All
 * timeout sets every counter back to zero.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.EventArgs;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Service;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class DashboardAgentStatisticsViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger("DashboardAgentStatisticsViewModel");

        /// <summary>
        /// Null until Initialize runs; UpdateCounters returns without changes while it is null.
        /// </summary>
        private AgentService _agentService;
        /// <summary>
        /// The only manager whose counts are shown; count events for other UCC names are ignored.
        /// </summary>
        private IUccManager _uccManager;
        
        private int _totalAgents;
        private AgentStatsViewModel _available;
        private AgentStatsViewModel _busy;
        private AgentStatsViewModel _away;
        private AgentStatsViewModel _offline;

        /// <summary>
        /// Passed to every count query and also picks the title suffix, so the numbers and the
        /// title follow the same setting.
        /// </summary>
        private bool _showAgentUccPresence;

        public DashboardAgentStatisticsViewModel()
        {
            InitData();
            // Ioc.Default must already hold an IConfigurationService, otherwise GetRequiredService
            // throws and construction fails.
            ConfigModule generalModule = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
            generalModule.CommitUpdateEvent += OnCommitUpdateEvent;
            // A missing setting means false; a present value goes through bool.Parse, which
            // accepts only true or false in any letter case and throws on anything else.
            _showAgentUccPresence = generalModule.Value("ShowAgentUccPresence")?.Value != null ? bool.Parse(generalModule.Value("ShowAgentUccPresence").Value) : false;
        }

        /// <summary>
        /// The suffix is computed on each read, but no change notification is raised for this
        /// property when the setting changes.
        /// </summary>
        public string ViewTitle { 
            get 
            { 
                var value = Resources.Properties.Resources.Dashboard_AgentStatisticsTitle;
                if (_showAgentUccPresence)
                {
                    value += $" ({Resources.Properties.Resources.Presence_Ucc})";
                }
                else
                {
                    value += $" ({Resources.Properties.Resources.Presence_Client})";
                }
                return value;
            } 
        }
        public int TotalAgents
        {
            get { return _totalAgents; }
            set
            {
                _totalAgents = value;
                OnPropertyChanged("TotalAgents");
            }
        }
        public AgentStatsViewModel Available
        {
            get { return _available; }
            set
            {
                _available = value;
                OnPropertyChanged(nameof(Available));
            }
        }
        public AgentStatsViewModel Busy
        {
            get { return _busy; }
            set
            {
                _busy = value;
                OnPropertyChanged(nameof(Busy));
            }
        }
        public AgentStatsViewModel Away
        {
            get { return _away; }
            set
            {
                _away = value;
                OnPropertyChanged(nameof(Away));
            }
        }
        public AgentStatsViewModel Offline
        {
            get { return _offline; }
            set
            {
                _offline = value;
                OnPropertyChanged(nameof(Offline));
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps a repeated call with the same service from
        /// attaching it twice. If a manager is already set, its counts are loaded at once.
        /// </summary>
        public void Initialize(AgentService agentService)
        {
            _agentService = agentService;
            _agentService.AgentCountUpdated -= OnAgentCountUpdated;
            _agentService.AgentCountUpdated += OnAgentCountUpdated;

            if (_uccManager != null)
            {
                OnAgentCountUpdated(this, new AgentCountUpdatedEventArgs(_uccManager.Name));
            }
        }

        /// <summary>
        /// Moves the timeout handler from the previous manager to the new one; passing null
        /// detaches it and leaves the counters as they are. Errors are logged and not rethrown.
        /// </summary>
        public void ConfigureUcc(IUccManager uccManager)
        {
            try
            {
                if (_uccManager != null)
                {
                    _uccManager.HubConnectionTimedOutEvent -= OnHubConnectionTimedOut;
                }

                _uccManager = uccManager;
                if (_uccManager != null)
                {
                    _uccManager.HubConnectionTimedOutEvent += OnHubConnectionTimedOut;

                    if (_agentService != null)
                    {
                        OnAgentCountUpdated(this, new AgentCountUpdatedEventArgs(_uccManager.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("ConfigureUcc error", ex);
            }
        }

        /// <summary>
        /// Acts only when given the instance currently configured; any other manager is ignored.
        /// </summary>
        public void RemoveUcc(IUccManager uccManager)
        {
            if (uccManager == this._uccManager)
            {
                _uccManager.HubConnectionTimedOutEvent -= OnHubConnectionTimedOut;
                _uccManager = null;

                ResetCounters();
            }
        }

        /// <summary>
        /// Runs from the constructor so the four stat objects exist before UpdateCounters and
        /// ResetCounters write their Value. Each object gets a Brush, a BrushV8 and a localised
        /// title.
        /// </summary>
        private void InitData()
        {
            TotalAgents = 0;
            var converter = new BrushConverter();
            Available = new AgentStatsViewModel() { Value = 0, Brush = (SolidColorBrush)(converter.ConvertFromString("#8EC045")), BrushV8 = (SolidColorBrush)(converter.ConvertFromString("#00D090")), Title = Resources.Properties.Resources.Status_Available };
            Busy = new AgentStatsViewModel() { Value = 0, Brush = (SolidColorBrush)(converter.ConvertFromString("#E9592A")), BrushV8 = (SolidColorBrush)(converter.ConvertFromString("#F73738")), Title = Resources.Properties.Resources.Status_Busy };
            Away = new AgentStatsViewModel() { Value = 0, Brush = (SolidColorBrush)(converter.ConvertFromString("#F8BA1A")), BrushV8 = (SolidColorBrush)(converter.ConvertFromString("#F5B818")), Title = Resources.Properties.Resources.Status_Away };
            Offline = new AgentStatsViewModel() { Value = 0, Brush = (SolidColorBrush)(converter.ConvertFromString("#BCD1DA")), BrushV8 = (SolidColorBrush)(converter.ConvertFromString("#C2D1DA")), Title = Resources.Properties.Resources.Status_Offline };
        }

        private void OnAgentCountUpdated(object sender, AgentCountUpdatedEventArgs args)
        {
            // The name comparison ignores case, so an event whose name differs from the manager's
            // only in letter case still updates the counts.
            if (_uccManager != null && _uccManager.Name.Equals(args.UccName, StringComparison.OrdinalIgnoreCase))
            {
                UpdateCounters(args.UccName);
            }
        }

        private void UpdateCounters(string uccName)
        {
            if (_agentService == null)
            {
                return;
            }

            // An empty status string asks for the total; the four named statuses follow as
            // separate queries for the same UCC name and presence source.
            TotalAgents = _agentService.GetAgentCount(uccName, string.Empty, _showAgentUccPresence);
            Available.Value = _agentService.GetAgentCount(uccName, "Available", _showAgentUccPresence);
            Busy.Value = _agentService.GetAgentCount(uccName, "Busy", _showAgentUccPresence);
            Away.Value = _agentService.GetAgentCount(uccName, "Away", _showAgentUccPresence);
            Offline.Value = _agentService.GetAgentCount(uccName, "Offline", _showAgentUccPresence);
        }

        private void ResetCounters()
        {
            TotalAgents = 0;
            Available.Value = 0;
            Busy.Value = 0;
            Away.Value = 0;
            Offline.Value = 0;
        }

        private void OnHubConnectionTimedOut(object sender, HubConnectionTimedOutEventArgs args)
        {
            // Strips the hub path so the URL can be compared with the manager's service URLs, e.g.
            // base/signalr/ becomes base; a URL that lacks the trailing slash is left unchanged.
            string url = args.Url;
            if (args.Url.Contains("signalr"))
            {
                url = url.Replace("/signalr/", string.Empty);
            }

            // Returns when no manager is set, or when the URL matches the attendant service URL
            // but not the dashboard service URL; any other URL, including one that matches
            // neither, goes on to the switch.
            if (_uccManager == null || 
                (!_uccManager.DashboardServiceUrl.Equals(url, StringComparison.OrdinalIgnoreCase) && _uccManager.AttendantServiceUrl.Equals(url, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            // Agent or All zeroes the counters, Dashboard or None re-reads them from AgentService,
            // and any other state does nothing.
            switch (args.TimedOutState)
            {
                case HubConnectionTimedOutState.Agent:
                case HubConnectionTimedOutState.All:

                    ResetCounters();
                    break;

                case HubConnectionTimedOutState.Dashboard:
                case HubConnectionTimedOutState.None:

                    UpdateCounters(_uccManager.Name);
                    break;
            }
        }

        private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            // Only the first Replace update named ShowAgentUccPresence, compared
            // case-insensitively, is used; its item is cast to ConfigurableValue and its text is
            // parsed with bool.Parse.
            if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
            {
                var updateItem = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Replace && u.ConfigurableItem.Name.Equals("ShowAgentUccPresence", StringComparison.OrdinalIgnoreCase));
                if (updateItem != null)
                {
                    var updateValue = bool.Parse((updateItem.ConfigurableItem as ConfigurableValue).Value);
                    // Counts are reloaded only when the value actually changes and a manager is
                    // set, e.g. true replaced by true does nothing.
                    if (_showAgentUccPresence != updateValue)
                    {
                        _showAgentUccPresence = updateValue;
                        if (_uccManager != null)
                        {
                            UpdateCounters(_uccManager.Name);
                        }
                    }
                }
            }
        }
    }
}
