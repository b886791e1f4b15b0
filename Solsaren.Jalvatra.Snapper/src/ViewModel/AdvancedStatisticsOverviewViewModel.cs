/*
 * Keeps two WPF-bindable views of queue and agent statistics in step with a statistics manager: a
 * flat list of rows sorted by skill, and a list of queue groups that each hold their personal
 * rows. ConfigureUccAsync, dashboard state changes of the UCC manager and the
 * EnableAdvancedStatistics setting open and close the subscriptions. Incoming row changes are
 * cached by row id and applied in batches by a background dispatcher timer, which builds the row
 * view models, their display strings, SLA colours and filter models. SLA settings pushed by the
 * manager rewrite the column headers, are stored in the general config module and are reported
 * through AdvancedStatisticsSettingUpdated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.EventArgs;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Helpers;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service;
using CommunityToolkit.Mvvm.DependencyInjection;
using IContactManager = Solsaren.Jalvatra.Client.GUI.Interface.IContactManager;
using UccRole = Solsaren.Jalvatra.Client.Interface.Ucc.UccRole;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// Collection updates run on the application dispatcher. Which subscriptions are open depends
    /// on the current UCC manager, the login state and the flag held in _enableAdvancedStatistics.
    /// </summary>
    public class AdvancedStatisticsOverviewViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new("AdvancedStatisticsOverviewViewModel", false);
        /// <summary>
        /// Static, so every instance hands the same lock to
        /// BindingOperations.EnableCollectionSynchronization for Statistics.
        /// </summary>
        private static readonly object _lock = new();

        /// <summary>
        /// Pending row changes, one per Row.Id. Entries stay after a tick unless their change type
        /// is Remove, so every tick re-applies all cached rows. Only UnSubscribeStatistics empties
        /// it.
        /// </summary>
        private readonly List<StatisticsRowChange> _statisticsRowUpdatesList;
        /// <summary>
        /// Works as a one-shot timer: the first row change while it is stopped starts it, and each
        /// tick stops it again, which batches bursts of changes.
        /// </summary>
        private readonly DispatcherTimer _reloadTimer;

        private ObservableCollection<AdvancedStatisticRowViewModel> _statistics;
        private ObservableCollection<AdvancedStatisticRowQueueViewModel> _queueStatistics;
        private bool _enableAdvancedStatistics;
        private string _headerHandledName;
        private string _headerHandledValueV8;
        private string _headerMissedName;
        private string _headerMissedValueV8;
        private string _headerSlaFormula;

        private IIdentityService _identityService;
        private ConfigModule _generalConfigModule;
        private IUccManager _uccManager;
        private IStatisticsManager _statisticsManager;
        private IContactManager _contactManager;

        public AdvancedStatisticsOverviewViewModel()
        {
            _log.Debug("ctor");

            // Created first because the V8 view source below takes its sort descriptions and
            // filter from it.
            OrganizeViewModel = new AdvancedStatisticsOrganizeViewModel();
            MainViewModel = Ioc.Default.GetRequiredService<MainViewModel>();
            MainViewModelV8 = Ioc.Default.GetRequiredService<MainViewModelV8>();
            _identityService = Ioc.Default.GetRequiredService<IIdentityService>();

            var configService = Ioc.Default.GetRequiredService<IConfigurationService>();
            _generalConfigModule = configService.GerneralModule;
            _generalConfigModule.CommitUpdateEvent += OnCommitUpdateEvent;

            // Read once here. After that only OnCommitUpdateEvent changes it, and it also attaches
            // or detaches the row-change handler.
            _enableAdvancedStatistics = _generalConfigModule.GetBool("EnableAdvancedStatistics");

            // The headers use the stored config until the manager pushes SLA settings. With SLA1
            // set to 20 this gives '(< 20s)'.
            HeaderHandledValueV8 = $"(< {_generalConfigModule.Value("SLA1").Value}s)";
            HeaderMissedValueV8 = $"(< {_generalConfigModule.Value("QuickDropValue").Value}s)";

            HeaderHandledName = $"{GetResource("AdvStatistics_Accepted")} {HeaderHandledValueV8}";
            HeaderMissedName = $"{GetResource("AdvStatistics_Missed")} {HeaderMissedValueV8}";

            HeaderSlaFormula = _generalConfigModule.Value("SlaFormula").Value ?? "";

            // Labels the sort and filter entries of the two V8 columns with the same threshold
            // text that UpdateHeader later replaces.
            OrganizeViewModel.UpdateSortType("DialoguesAcceptedSla1V8", HeaderHandledValueV8);
            OrganizeViewModel.UpdateSortType("DialoguesQuickDroppedV8", HeaderMissedValueV8);

            OrganizeViewModel.FilterViewModel.HeaderHandledValueV8 = HeaderHandledValueV8;
            OrganizeViewModel.FilterViewModel.HeaderMissedValueV8 = HeaderMissedValueV8;

            // Each SubscribeStatistics replaces it and UnSubscribeStatistics cancels it. Both
            // change handlers stop their loops once it is cancelled.
            CTS = new CancellationTokenSource();

            Statistics = new ObservableCollection<AdvancedStatisticRowViewModel>();
            QueueStatisticsV8 = new ObservableCollection<AdvancedStatisticRowQueueViewModel>();

            // The flat view is always sorted by Skill ascending and has no filter. The V8 view
            // uses the organize view model's sort list and filter.
            StatisticsViewSource = new CollectionViewSourceModel(Statistics,
                new List<SortDescription> { new SortDescription("Skill", ListSortDirection.Ascending) }, null);
            StatisticsViewSourceV8 = new CollectionViewSourceModel(
                QueueStatisticsV8,
                OrganizeViewModel.QueueSortDescriptionList,
                OrganizeViewModel.Filter);

            _statisticsRowUpdatesList = new List<StatisticsRowChange>();
            // Ticks at Background priority on the application dispatcher, so batched updates run
            // after higher-priority UI work.
            _reloadTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
            _reloadTimer.Tick += OnReloadTimerTick;

            _statisticsManager = Ioc.Default.GetRequiredService<IStatisticsManager>();
            // SLA settings are handled at all times, but row changes only while advanced
            // statistics are enabled.
            _statisticsManager.UccStatisticsSlaSettings += OnUccStatisticsSlaSettings;

            if (_enableAdvancedStatistics)
            {
                _statisticsManager.UccStatisticsRowChanged += OnUccStatisticsRowChanged;
            }
        }

        /// <summary>
        /// Raised with null arguments when Statistics is replaced. After SLA settings arrive it is
        /// raised with the pushed values and per-setting change flags.
        /// </summary>
        public event EventHandler<AdvancedStatisticsSettingsUpdatedEventArgs> AdvancedStatisticsSettingUpdated;

        public AdvancedStatisticsOrganizeViewModel OrganizeViewModel { get; }

        public MainViewModel MainViewModel { get; set; }

        public MainViewModelV8 MainViewModelV8 { get; }

        public CancellationTokenSource CTS { get; private set; }

        public ObservableCollection<AdvancedStatisticRowViewModel> Statistics
        {
            get => _statistics;
            set
            {
                _statistics = value;
                OnPropertyChanged(nameof(Statistics));
                AdvancedStatisticsSettingUpdated?.Invoke(this, null);
            }
        }

        public ObservableCollection<AdvancedStatisticRowQueueViewModel> QueueStatisticsV8
        {
            get => _queueStatistics;
            set
            {
                _queueStatistics = value;
                OnPropertyChanged(nameof(QueueStatisticsV8));
            }
        }

        public string HeaderHandledName
        {
            get => _headerHandledName;
            set
            {
                _headerHandledName = value;
                OnPropertyChanged(nameof(HeaderHandledName));
            }
        }

        public string HeaderHandledValueV8
        {
            get => _headerHandledValueV8;
            set
            {
                _headerHandledValueV8 = value;
                OnPropertyChanged(nameof(HeaderHandledValueV8));
            }
        }

        public string HeaderMissedName
        {
            get => _headerMissedName;
            set
            {
                _headerMissedName = value;
                OnPropertyChanged(nameof(HeaderMissedName));
            }
        }

        public string HeaderMissedValueV8
        {
            get => _headerMissedValueV8;
            set
            {
                _headerMissedValueV8 = value;
                OnPropertyChanged(nameof(HeaderMissedValueV8));
            }
        }

        public string HeaderSlaFormula
        {
            get => _headerSlaFormula;
            set
            {
                _headerSlaFormula = value;
                OnPropertyChanged(nameof(HeaderSlaFormula));
            }
        }

        public CollectionViewSourceModel StatisticsViewSource { get; }
        public CollectionViewSourceModel StatisticsViewSourceV8 { get; }

        private bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

        /// <summary>
        /// True only when a UCC manager is set, its role has the Supervisor flag and the identity
        /// service reports a logged-on user.
        /// </summary>
        private bool IsSupervisor => _uccManager != null && _uccManager.Role.HasFlag(UccRole.Supervisor) && IsLoggedOn;

        /// <summary>
        /// Swaps the UCC manager. The old manager is unhooked first, and if its dashboard service
        /// is Up its SLA and row subscriptions are closed. Then the new manager is hooked and, when
        /// Up, subscribed. The whole sequence runs on the dispatcher, and awaiting the task that
        /// Invoke returns keeps the steps in order. The method is async void, so failures are only
        /// logged here.
        /// </summary>
        public async void ConfigureUccAsync(IUccManager uccManager)
        {
            try
            {
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    if (_uccManager != null)
                    {
                        _uccManager.StateChanged -= OnStateChanged;

                        if (_uccManager.DashboardServiceState == State.Up)
                        {
                            await UnSubscribeSlaSettings();
                            await UnSubscribeStatistics();
                        }
                    }

                    _uccManager = uccManager;

                    // The contact manager is resolved at most once, and only for a logged-on V8
                    // client. UpdateRow uses its presence to decide how to look up display names.
                    if (IsLoggedOn && _contactManager == null && _identityService.ClientType == ClientType.V8)
                    {
                        _contactManager = Ioc.Default.GetRequiredService<IContactManager>();
                    }

                    if (_uccManager != null)
                    {
                        _uccManager.StateChanged += OnStateChanged;

                        // If the dashboard is not Up yet, OnStateChanged subscribes later, when it
                        // reports Up.
                        if (_uccManager.DashboardServiceState == State.Up)
                        {
                            await SubscribeSlaSettings();
                            await SubscribeStatistics();
                        }
                    }

                    // Refreshing both views re-applies sort and filter after the manager change.
                    StatisticsViewSource.View.Refresh();
                    StatisticsViewSourceV8.View.Refresh();
                });
            }
            catch (Exception e)
            {
                _log.Error("ConfigureUccAsync error", e);
            }
        }

        /// <summary>
        /// Does nothing while advanced statistics are disabled. A fresh token source lets the
        /// change handlers run again after an earlier UnSubscribeStatistics cancelled the old one.
        /// </summary>
        public async Task SubscribeStatistics()
        {
            if (!_enableAdvancedStatistics)
            {
                return;
            }

            CTS = new CancellationTokenSource();
            // Lets WPF access Statistics from other threads under the shared static lock.
            // UnSubscribeStatistics undoes this.
            BindingOperations.EnableCollectionSynchronization(Statistics, _lock);

            // The subscription is made for the logged-on agent's SIP URI. When no user is logged
            // on, only the token and the collection synchronisation are set up.
            if (IsLoggedOn)
            {
                try
                {
                    await _statisticsManager.SubscribeSipUriStatisticsAsync(_identityService.AgentSipUri);
                }
                catch (Exception e)
                {
                    _log.Error("SubscribeStatistics", e);
                }
            }
        }

        /// <summary>
        /// Unlike row statistics, SLA settings are subscribed whatever the EnableAdvancedStatistics
        /// flag says. Errors are logged and swallowed.
        /// </summary>
        public async Task SubscribeSlaSettings()
        {
            try
            {
                await _statisticsManager.SubscribeStatisticsSlaSettingsAsync();
            }
            catch (Exception e)
            {
                _log.Error("SubscribeSlaSettings", e);
            }
        }

        /// <summary>
        /// Tears down in order: it stops the pending tick, cancels running loops, drops the cached
        /// changes and both displayed collections, and releases the collection synchronisation.
        /// Then it unsubscribes remotely with the current UCC manager. Unlike SubscribeStatistics,
        /// it runs even when advanced statistics are disabled.
        /// </summary>
        public async Task UnSubscribeStatistics()
        {
            _reloadTimer.Stop();
            CTS.Cancel();

            _statisticsRowUpdatesList.Clear();
            QueueStatisticsV8.Clear();
            Statistics.Clear();
            BindingOperations.DisableCollectionSynchronization(Statistics);

            if (IsLoggedOn)
            {
                try
                {
                    await _statisticsManager.UnsubscribeSipUriStatisticsAsync(_identityService.AgentSipUri, _uccManager);
                }
                catch (Exception e)
                {
                    _log.Error("UnSubscribeStatistics", e);
                }
            }
        }

        /// <summary>
        /// Passes the current _uccManager, so ConfigureUccAsync must call it before replacing the
        /// manager.
        /// </summary>
        public async Task UnSubscribeSlaSettings()
        {
            try
            {
                await _statisticsManager.UnsubscribeStatisticsSlaSettingsAsync(_uccManager);
            }
            catch (Exception e)
            {
                _log.Error("UnSubscribeSlaSettings", e);
            }
        }

        /// <summary>
        /// Fills a freshly built row view model from a statistics row: display strings, agent
        /// names, SLA text and colours, and finally its filter model. Missing counts become 0, and
        /// a missing average handling time becomes zero.
        /// </summary>
        private async Task UpdateRow(StatisticsRow row, AdvancedStatisticRowViewModel rowViewModel)
        {
            var aht = row.AverageHandlingTime ?? TimeSpan.Zero;

            rowViewModel.AgentDisplayName = GetResource("AdvStatistics_PersonalToolTip");
            rowViewModel.ModalityType = GetModalityType(row.InteractionType);
            rowViewModel.UccName = row.UccName;
            // The shown active time includes the average handling time. With ActiveTime 01:02:03
            // and AHT 00:00:57 the text is '01:03:00'. The hh format shows only the hours part, so
            // whole days are dropped.
            rowViewModel.ActiveTime = (row.ActiveTime + aht).ToString(@"hh\:mm\:ss");
            rowViewModel.DialoguesHandledV8 = $"{row.DialoguesHandled}";
            rowViewModel.DialoguesAcceptedSla1V8 = $"({row.DialoguesAcceptedSla1})";
            // Combined cell text. For example, 12 handled with 9 inside SLA1 gives '12 (9)', and
            // Missed follows the same pattern with quick drops.
            rowViewModel.Handled = rowViewModel.DialoguesHandledV8 + " " + rowViewModel.DialoguesAcceptedSla1V8;
            rowViewModel.DialoguesMissedV8 = $"{row.DialoguesMissed ?? 0}";
            rowViewModel.DialoguesQuickDroppedV8 = $"({row.DialoguesQuickDropped ?? 0})";
            rowViewModel.Missed = rowViewModel.DialoguesMissedV8 + " " + rowViewModel.DialoguesQuickDroppedV8;
            rowViewModel.Aht = aht.ToString(@"hh\:mm\:ss");

            // On personal rows, supervisors see the agent's SIP URI, without its 'sip:' prefix,
            // after the tooltip text.
            if (IsSupervisor && rowViewModel.RowType != RowType.Queue)
            {
                rowViewModel.AgentDisplayName += ": " + row.AgentSipUri.Replace("sip:", string.Empty);
            }

            // With a contact manager, the V8 name is the contact's display name when it has one.
            // Otherwise, or when the lookup throws, it falls back to the SIP URI without 'sip:'.
            // Queue rows have no SIP URI and get an empty name.
            if (_contactManager != null && !string.IsNullOrEmpty(row.AgentSipUri))
            {
                var agentDisplayName = row.AgentSipUri.Replace("sip:", string.Empty);
                try
                {
                    var contact = await _contactManager.GetContactBySipUriAsync(ContactHelper.StringToSip(row.AgentSipUri));
                    if (!string.IsNullOrEmpty(contact.DisplayName))
                    {
                        agentDisplayName = contact.DisplayName;
                    }
                }
                catch (Exception e)
                {
                    _log.Error("UpdateRow", e);
                }

                rowViewModel.AgentDisplayNameV8 = agentDisplayName;
            }
            else
            {
                rowViewModel.AgentDisplayNameV8 = !string.IsNullOrEmpty(row.AgentSipUri) 
                    ? row.AgentSipUri.Replace("sip:", string.Empty) 
                    : string.Empty;
            }

            // A null or NaN SLA counts as 0, which shows as '0%' in the offline colour.
            var sla = row.ServiceLevelAgreementPercentage ?? 0;
            if (double.IsNaN(sla))
            {
                sla = 0;
            }

            rowViewModel.Sla = $"{(int)sla}%";
            // Colour bands: above 0 and below 80 is busy, 80 or more is available, and 0 or below
            // is offline. The text truncates, so 79.6 shows '79%' in the busy colour, while the
            // filter model rounds it to 80.
            if (sla is < 80 and > 0)
            {
                rowViewModel.SlaColor = Colors.Busy;
                rowViewModel.SlaColorV8 = Colors.BusyFullColorV8;
            }
            else if (sla >= 80)
            {
                rowViewModel.SlaColor = Colors.Available;
                rowViewModel.SlaColorV8 = Colors.AvailableFullColorV8;
            }
            else
            {
                rowViewModel.SlaColor = Colors.Offline;
                rowViewModel.SlaColorV8 = Colors.OfflineFullColorV8;
            }

            UpdateRowFilterModel(row, rowViewModel, rowViewModel.ActiveTime, rowViewModel.Aht, sla);
        }

        /// <summary>
        /// Turns the formatted strings into numbers for filtering. For example,
        /// TimeSpan.Parse('01:03:00').TotalSeconds is 3780, which int.Parse reads back from its
        /// string form. Math.Round rounds halves to even, so an SLA of 80.5 gives 80.
        /// </summary>
        private void UpdateRowFilterModel(StatisticsRow row,
            AdvancedStatisticRowViewModel rowViewModel,
            string activeTime,
            string aht,
            double sla)
        {
            rowViewModel.FilterModelV8 =
                new AdvancedStatisticRowFilterModel
                {
                    AgentDisplayNameV8 = rowViewModel.AgentDisplayNameV8,
                    Skill = rowViewModel.Skill,
                    RowType = rowViewModel.RowType,
                    ActiveTime = int.Parse($"{TimeSpan.Parse(activeTime ?? "").TotalSeconds}"),
                    DialoguesHandled = row.DialoguesHandled,
                    DialoguesAcceptedSla1 = row.DialoguesAcceptedSla1,
                    DialoguesMissed = row.DialoguesMissed ?? 0,
                    DialoguesQuickDropped = row.DialoguesQuickDropped ?? 0,
                    Aht = int.Parse($"{TimeSpan.Parse(aht ?? "").TotalSeconds}"),
                    Sla = int.Parse($"{Math.Round(sla)}"),
                    ModalityType = rowViewModel.ModalityType
                };
        }

        private string GetResource(string key)
        {
            return Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Only chat and email queues map to a modality; every other interaction type becomes
        /// Unknown.
        /// </summary>
        private ExtendedModalityType GetModalityType(InteractionType interactionType)
        {
            return interactionType switch
            {
                InteractionType.ChatQueue => ExtendedModalityType.ChatQueue,
                InteractionType.EmailQueue => ExtendedModalityType.EmailQueue,
                _ => ExtendedModalityType.Unknown
            };
        }

        /// <summary>
        /// number is the index into the names array of OnUccStatisticsSlaSettings. 0 is the
        /// quick-drop threshold (missed header), 1 is SLA1 (accepted header) and 3 is the SLA
        /// formula. 2 (SLA2) matches no case and is ignored. A quick-drop value of '5' gives a
        /// missed header of the localized text followed by '(&lt; 5)', and a V8 value of '(&lt;
        /// 5s)'.
        /// </summary>
        private void UpdateHeader(string value, int number)
        {
            switch (number)
            {
                case 0:
                    var missedName = GetResource("AdvStatistics_Missed");
                    HeaderMissedName = $"{missedName} (< {value})";
                    HeaderMissedValueV8 = $"(< {value}s)";
                    var resultMissed = $"{missedName} {HeaderMissedValueV8}";
                    OrganizeViewModel.UpdateSortType("DialoguesQuickDroppedV8", resultMissed);
                    OrganizeViewModel.FilterViewModel.HeaderMissedValueV8 = resultMissed;
                    break;
                case 1:
                    var acceptedName = GetResource("AdvStatistics_Accepted");
                    HeaderHandledName = $"{acceptedName} (< {value})";
                    HeaderHandledValueV8 = $"(< {value}s)";
                    var resultAccepted = $"{acceptedName} {HeaderHandledValueV8}";
                    OrganizeViewModel.UpdateSortType("DialoguesAcceptedSla1V8", resultAccepted);
                    OrganizeViewModel.FilterViewModel.HeaderHandledValueV8 = resultAccepted;
                    break;
                case 3:
                    HeaderSlaFormula = value;
                    break;
            }
        }

        /// <summary>
        /// Only an Up transition reported by the dashboard service triggers subscription. Other
        /// senders and other states do nothing here.
        /// </summary>
        private async void OnStateChanged(object sender, StateChangedEventArgs args)
        {
            if (sender is IDashboardService && args.NewState == State.Up)
            {
                await SubscribeSlaSettings();
                await SubscribeStatistics();
            }
        }

        private void InvokeAdvancedStatisticsSettingUpdated(string[] settings, bool[] isChanged)
        {
            AdvancedStatisticsSettingUpdated?.Invoke(this, new AdvancedStatisticsSettingsUpdatedEventArgs(settings, isChanged));
        }

        /// <summary>
        /// Handles SLA settings pushed by the statistics manager. names and values are parallel
        /// arrays, and UpdateHeader relies on their indexes.
        /// </summary>
        private void OnUccStatisticsSlaSettings(object sender, StatisticsSlaSettingsEventArgs args)
        {
            _log.Debug("OnUccStatisticsSlaSettings");

            string[] names =
            {
                "QuickDropValue",
                "SLA1",
                "SLA2",
                "SlaFormula"
            };
            // Thresholds are turned into seconds in the current culture's number format, so 20
            // seconds becomes '20'. That string is compared with the stored value.
            string[] values =
            {
                args.StatisticsSlaSettings.QuickDropThreshold.TotalSeconds.ToString(),
                args.StatisticsSlaSettings.ServiceLevelThreshold1.TotalSeconds.ToString(),
                args.StatisticsSlaSettings.ServiceLevelThreshold2.TotalSeconds.ToString(),
                args.StatisticsSlaSettings.ServiceLevelFormula ?? string.Empty
            };
            var isChanged = new bool[4];
            for (var i = 0; i < names.Length; i++)
            {
                try
                {
                    var cv = _generalConfigModule.Value(names[i]);
                    // Any non-empty value refreshes the headers, even when it equals the stored
                    // one.
                    if (values[i] != string.Empty)
                    {
                        UpdateHeader(values[i], i);
                    }

                    // Empty values and values equal to the stored string are skipped, so only real
                    // changes are flagged and committed.
                    if (values[i] == string.Empty || values[i] == cv.Value)
                    {
                        continue;
                    }

                    isChanged[i] = true;
                    // Replaces the stored item with a new ConfigurableValue that copies name,
                    // description, mandatory flag and default value and carries the new value. A
                    // commit follows for each changed setting.
                    var obj = new ConfigurableValue(cv.Name, cv.Description, cv.Mandatory, cv.DefaultValue, true, true)
                    {
                        Value = values[i]
                    };
                    // If the name is not found, FindIndex returns -1 and the indexer throws. The
                    // error is logged for that setting and the loop goes on with the next one.
                    var index = _generalConfigModule.ConfigurableItems.FindIndex(x => x.Name == names[i]);
                    _generalConfigModule.ConfigurableItems[index] = obj;
                    _generalConfigModule.Commit();
                }
                catch (Exception e)
                {
                    _log.Error(e, "OnUccStatisticsSlaSettings");
                }
            }

            // Listeners receive all four values, including unchanged ones, and isChanged tells
            // which were committed.
            InvokeAdvancedStatisticsSettingUpdated(values, isChanged);
        }

        /// <summary>
        /// Only caches changes and leaves view updates to the timer tick. A change that arrives
        /// while the cache is empty gets a 0 s interval and shows at once. Otherwise the interval
        /// is 30 s, so after the first batch, updates are applied at most every 30 s.
        /// </summary>
        private void OnUccStatisticsRowChanged(object sender, StatisticsRowChangeEventArgs args)
        {
            if (!_reloadTimer.IsEnabled)
            {
                _reloadTimer.Interval = _statisticsRowUpdatesList.Count == 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(30);
                _reloadTimer.Start();
            }

            // TakeWhile stops at the first item seen after the token is cancelled, so an
            // unsubscribe during a batch drops the rest of it.
            var parameters = args.StatisticsRowChanges
                .TakeWhile(x => !CTS.IsCancellationRequested);

            foreach (var item in parameters)
            {
                // A later change for the same row id overwrites the earlier one. An Add followed
                // by an Update before the tick therefore leaves only the Update.
                var cacheIndex = _statisticsRowUpdatesList.FindIndex(x => x.Row.Id == item.Row.Id);
                if (cacheIndex >= 0)
                {
                    _statisticsRowUpdatesList[cacheIndex] = item;
                    continue;
                }

                _statisticsRowUpdatesList.Add(item);
            }
        }

        /// <summary>
        /// Applies all cached row changes to the collections on the dispatcher and refreshes the
        /// views. The method is async void, so errors are logged here.
        /// </summary>
        private async void OnReloadTimerTick(object sender, System.EventArgs e)
        {
            // Stopping first makes each start of the timer yield one tick; the next row change
            // starts it again.
            _reloadTimer.Stop();

            try
            {
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    // Sorted by queue name, with the queue row (empty SIP URI) ahead of its
                    // personal rows. This way the queue group exists before its personal rows look
                    // for it by Skill.
                    var cacheRows = _statisticsRowUpdatesList.OrderBy(x => x.Row.QueueName)
                        .ThenByDescending(x => string.IsNullOrEmpty(x.Row.AgentSipUri)).ToList();

                    // Processing stops at the first cached row whose UccName differs from the
                    // current manager's name, or once the token is cancelled.
                    var parameters = cacheRows
                        .TakeWhile(x => !CTS.IsCancellationRequested && x.Row.UccName.Equals(_uccManager.Name));

                    foreach (var item in parameters)
                    {
                        var row = item.Row;
                        // A new view model is built for every change. Contains, IndexOf and Remove
                        // below find existing rows through its Equals.
                        var rowViewModel = new AdvancedStatisticRowViewModel
                        {
                            Id = row.Id,
                            Skill = row.QueueName,
                            RowType = string.IsNullOrEmpty(row.AgentSipUri) ? RowType.Queue : RowType.Personal
                        };

                        // Add inserts the row only if no equal row is present. Update replaces an
                        // equal row and otherwise leaves Statistics unchanged. Both then go on to
                        // fill the row and update the queue tree.
                        switch (item.ChangeType)
                        {
                            case StatisticsRowChangeType.Add:
                                if (!Statistics.Contains(rowViewModel))
                                {
                                    Statistics.Add(rowViewModel);
                                }

                                break;

                            case StatisticsRowChangeType.Update:
                                var index = Statistics.IndexOf(rowViewModel);
                                if (index >= 0)
                                {
                                    Statistics[index] = rowViewModel;
                                }

                                break;

                            // Takes the row out of the flat list and out of the personal list of
                            // the queue group with the same Skill. It also drops the cached change
                            // and skips the filling below.
                            case StatisticsRowChangeType.Remove:
                                Statistics.Remove(rowViewModel);
                                var findQueue = QueueStatisticsV8.FirstOrDefault(x => x.RowViewModel.Skill == rowViewModel.Skill);
                                findQueue?.PersonalRowCollection.Remove(rowViewModel);

                                if (_statisticsRowUpdatesList.Contains(item))
                                {
                                    _statisticsRowUpdatesList.Remove(item);
                                }

                                continue;
                        }

                        await UpdateRow(row, rowViewModel);

                        // A queue row replaces the header of the group matched by Id, or starts a
                        // new group. A personal row goes into the group with the same Skill,
                        // replacing an equal entry or being appended. A personal row without a
                        // matching group stays only in the flat Statistics list.
                        if (rowViewModel.RowType == RowType.Queue)
                        {
                            var findQueue = QueueStatisticsV8.FirstOrDefault(x => x.RowViewModel.Id == rowViewModel.Id);
                            if (findQueue != null)
                            {
                                findQueue.RowViewModel = rowViewModel;
                            }
                            else
                            {
                                QueueStatisticsV8.Add(new AdvancedStatisticRowQueueViewModel(null)
                                {
                                    RowViewModel = rowViewModel
                                });
                            }
                        }
                        else
                        {
                            var findQueue = QueueStatisticsV8.FirstOrDefault(x => x.RowViewModel.Skill == rowViewModel.Skill);
                            if (findQueue != null)
                            {
                                var personalIndex = findQueue.PersonalRowCollection.IndexOf(rowViewModel);
                                if (personalIndex >= 0)
                                {
                                    findQueue.PersonalRowCollection[personalIndex] = rowViewModel;
                                }
                                else
                                {
                                    findQueue.PersonalRowCollection.Add(rowViewModel);
                                }

                                findQueue.PersonalRowCollectionViewSource.View.Refresh();
                            }
                        }
                    }

                    // Filter choices are rebuilt from every row's filter model, and only when
                    // there are rows.
                    if (Statistics.Any())
                    {
                        OrganizeViewModel.FilterViewModel.UpdateFilterTypeViewModels(Statistics.Select(x => x.FilterModelV8));
                    }

                    StatisticsViewSource.View.Refresh();
                    StatisticsViewSourceV8.View.Refresh();

                    // The count covers the whole cache, which keeps earlier entries, not just the
                    // rows applied in this tick.
                    _log.Debug($"{nameof(OnReloadTimerTick)} - Row statistics updated with count: {_statisticsRowUpdatesList.Count}");
                });
            }
            catch (Exception ex)
            {
                _log.Error("OnReloadTimerTick error", ex);
            }
        }

        /// <summary>
        /// Reacts only to an Updated EnableAdvancedStatistics item (name compared ignoring case),
        /// and only when its value flips. Turning it on attaches the row handler and subscribes;
        /// turning it off detaches the handler and unsubscribes.
        /// </summary>
        private async void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            if (eventArgs.CommitUpdates == null || !eventArgs.CommitUpdates.Any())
            {
                return;
            }

            var updatedCfg = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Updated &&
                                                        u.ConfigurableItem.Name.Equals("EnableAdvancedStatistics", StringComparison.OrdinalIgnoreCase));
            if (updatedCfg != null)
            {
                // The value must be a boolean string such as 'true' or 'False'; bool.Parse throws
                // on anything else.
                var value = bool.Parse((updatedCfg.ConfigurableItem as ConfigurableValue).Value);
                if (!_enableAdvancedStatistics && value)
                {
                    _enableAdvancedStatistics = value;
                    _statisticsManager.UccStatisticsRowChanged += OnUccStatisticsRowChanged;
                    await SubscribeStatistics();
                }
                else if (_enableAdvancedStatistics && !value)
                {
                    _enableAdvancedStatistics = value;
                    _statisticsManager.UccStatisticsRowChanged -= OnUccStatisticsRowChanged;
                    await UnSubscribeStatistics();
                }
            }
        }
    }
}
