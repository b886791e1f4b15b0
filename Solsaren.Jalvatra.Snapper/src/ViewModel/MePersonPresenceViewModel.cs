/*
 * Builds the presence choices the me-person panel shows and applies the one a user picks.
 * Initialize must run first: it keeps the identity service and main view model, subscribes to the
 * dashboard's reason code collection and, for a logged-on agent, adds the fixed status rows.
 * ConfigureUcc later rebuilds the list and, with a manager, replaces the Available and Reset rows
 * with the dashboard's reset reason code. From then on, collection change events add and remove
 * reason code rows. ChangePresenceAsync sends a chosen row either to the dashboard as a reason
 * code or to the identity service as a plain status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Client.GUI.Components;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Helpers;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service;
using Status = Solsaren.Jalvatra.Client.Generic.Status;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// One selectable entry in the presence list. When IsReasonCode is set, ReasonCode carries the
    /// code that picking the row sends; otherwise its Status is sent. Each setter raises
    /// PropertyChanged even when the value is unchanged.
    /// </summary>
    public class MePersonPresenceRowViewModel : ObservableRecipient
    {
        private bool _isReasonCode;
        private ReasonCode _reasonCode;
        private string _statusTitle;
        private Status _status;
        private System.Windows.Media.Brush _statusColor;

        public MePersonPresenceRowViewModel(Status status)
        {
            Status = status;
        }

        public bool IsReasonCode
        {
            get => _isReasonCode;
            set
            {
                _isReasonCode = value;
                OnPropertyChanged(nameof(IsReasonCode));
            }
        }

        public ReasonCode ReasonCode
        {
            get => _reasonCode;
            set
            {
                _reasonCode = value;
                OnPropertyChanged(nameof(ReasonCode));
            }
        }

        public string StatusTitle
        {
            get => _statusTitle;
            set
            {
                _statusTitle = value;
                OnPropertyChanged(nameof(StatusTitle));
            }
        }

        public Status Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public System.Windows.Media.Brush StatusColor
        {
            get => _statusColor;
            set
            {
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }
    }

    public class MePersonPresenceViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger(nameof(MePersonPresenceViewModel), false);
        /// <summary>
        /// Static, so every instance shares one lock object for the collection synchronization that
        /// OnLoaded turns on.
        /// </summary>
        private static readonly object _lock = new object();
        private ICollectionView _presenceViewSource;
        private IUccManager _uccManager;

        private readonly List<Status> _defaultStatusList;
        private IIdentityService _identityService;
        private MePersonViewModel _mePersonViewModel;
        private MainViewModelV8 _mainViewModelV8;
        private string _agentUri;
        /// <summary>
        /// The row ConfigureUcc made for the reset reason code. A dashboard change with no new
        /// items keeps this row and drops the other reason code rows. It is null until ConfigureUcc
        /// runs with a manager.
        /// </summary>
        private MePersonPresenceRowViewModel _resetReasonCodeRow;

        public MePersonPresenceViewModel()
        {
            Presence = new ObservableCollection<MePersonPresenceRowViewModel>();

            PresenceViewSource = CollectionViewSource.GetDefaultView(Presence);
            // The view sorts by the Status enum's order and then by title, so the order in which
            // rows are added never decides where they appear.
            PresenceViewSource.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Ascending));
            PresenceViewSource.SortDescriptions.Add(new SortDescription("StatusTitle", ListSortDirection.Ascending));
            _defaultStatusList = new List<Status>
            {
                Status.Available,
                Status.Away,
                Status.BeRightBack,
                Status.Busy,
                Status.DoNotDisturb,
                Status.Reset
            };
        }

        /// <summary>
        /// False whenever Initialize has not yet supplied an identity service.
        /// </summary>
        public bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

        public ObservableCollection<MePersonPresenceRowViewModel> Presence { get; }

        public ICollectionView PresenceViewSource
        {
            get => _presenceViewSource;
            set
            {
                _presenceViewSource = value;
                OnPropertyChanged(nameof(PresenceViewSource));
            }
        }

        public void Initialize(IIdentityService identityService, MainViewModelV8 mainViewModelV8, MePersonViewModel mePersonViewModel)
        {
            _mePersonViewModel = mePersonViewModel;
            _identityService = identityService ?? throw new ArgumentNullException(nameof(identityService));
            _agentUri = string.Empty;
            _mainViewModelV8 = mainViewModelV8;

            // The main view model must not be null here, since its dashboard collection is
            // subscribed to at once; from then on rows come and go through
            // OnReasonCodesCollectionChanged.
            _mainViewModelV8.DashboardViewModel.ReasonCodes.ReasonCodes.CollectionChanged += OnReasonCodesCollectionChanged;

            // Raised before the check below so bindings read the logon state of the new identity
            // service.
            OnPropertyChanged(nameof(IsLoggedOn));
            if (IsLoggedOn)
            {
                _agentUri = _identityService.AgentSipUri;

                AddDefaultStatuses();
            }
        }

        public void ConfigureUcc(IUccManager uccManager)
        {
            // Invoke blocks until the UI thread has rebuilt the list, since Presence is bound to
            // the view.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Rebuilt from the defaults each time, so repeated calls never pile up rows. The
                    // dashboard list has just listed its fixed presences again, which the defaults show;
                    // the contact centre's reason codes come after this.
                    Presence.Clear();
                    AddDefaultStatuses();

                    _uccManager = uccManager;

                    if (_uccManager != null)
                    {
                        // With a manager, the plain Available and Reset rows are dropped and the
                        // reset reason code added next takes their place. If AddDefaultStatuses
                        // added nothing, because the user is not a logged-on agent, there is
                        // nothing to remove.
                        var oldRows = Presence.Where(x => x.Status == Status.Available || x.Status == Status.Reset).ToList();
                        foreach (var row in oldRows)
                        {
                            Presence.Remove(row);
                        }

                        var resetReasonCode = _mainViewModelV8.DashboardViewModel.ReasonCodes.GetResetReasonCode();
                        LoadReasonCode(resetReasonCode);
                        // Add appends to the collection and the sort applies only to the view, so
                        // Last is the row LoadReasonCode just added.
                        _resetReasonCodeRow = Presence.Last();
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("ConfigureUcc error", ex, "ConfigureUcc");
                }
            });
        }


        /// <summary>
        /// Runs MePersonCommand first whenever it can execute, then applies the row. A reason code
        /// row goes to the dashboard's reason code handler whatever the client type. A plain status
        /// row is applied only for a logged-on agent and is otherwise ignored. Errors are logged
        /// and not rethrown, so callers never see them.
        /// </summary>
        internal async Task ChangePresenceAsync(MePersonPresenceRowViewModel rowViewModel)
        {
            _log.Debug("ChangePresenceAsync", method: "ChangePresenceAsync");

            try
            {
                if (_mainViewModelV8.MePersonCommand.CanExecute(null))
                {
                    _mainViewModelV8.MePersonCommand.Execute(null);
                }

                if (rowViewModel.IsReasonCode)
                {
                    await _mainViewModelV8.DashboardViewModel.ReasonCodes.OnReasonCodeChangedCommand(rowViewModel.ReasonCode);
                }
                else
                {
                    if (IsLoggedOn && _identityService.ClientType == ClientType.Agent)
                    {
                        await _identityService.Self.ChangePresenceAsync(rowViewModel.Status);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("ChangePresenceAsync ChangePresenceAsync error", exception: ex, method: "ChangePresenceAsync");
            }
        }

        /// <summary>
        /// Turns on cross-thread synchronization for Presence before asking the dashboard to fetch
        /// reason codes. The fetched codes reach this class as collection change events.
        /// </summary>
        internal async void OnLoaded(object sender, RoutedEventArgs args)
        {
            BindingOperations.EnableCollectionSynchronization(Presence, _lock);

            await _mainViewModelV8.DashboardViewModel.ReasonCodes.GetReasonCodes();
        }

        /// <summary>
        /// Pairs with OnLoaded: synchronization is switched off each time the view unloads and back
        /// on when it loads again.
        /// </summary>
        internal void OnUnLoaded(object sender, RoutedEventArgs args)
        {
            BindingOperations.DisableCollectionSynchronization(Presence);
        }

        internal void OnSettingsButton(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            ExecuteChangeViewCommand();
        }

        /// <summary>
        /// The flag is set on the settings view model from the container before the view switches,
        /// so it is already in place when the settings page shows.
        /// </summary>
        internal void OnSettingsButtonTabUcc(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            var svm = Ioc.Default.GetRequiredService<SettingsOverviewViewModelV8>();
            svm.OpenAddUccTab = true;
            ExecuteChangeViewCommand();
        }

        private void ExecuteChangeViewCommand()
        {
            // Does nothing until MePersonViewModel has built its pages, since CanExecute is false
            // before that.
            if (_mePersonViewModel.ChangeViewCommand.CanExecute(SnapperV8MePersonPageView.Settings))
            {
                _mePersonViewModel.ChangeViewCommand.Execute(SnapperV8MePersonPageView.Settings);
            }
        }
        private void AddDefaultStatuses()
        {
            // Users who are not logged-on agents get no fixed rows, so for them Presence holds
            // only reason code rows.
            if (!IsLoggedOn || _identityService.ClientType != ClientType.Agent) return;

            foreach (var status in _defaultStatusList)
            {
                var row = CreateRowViewModel(status);
                Presence.Add(row);
            }
        }

        private void LoadReasonCode(ReasonCode reasonCode)
        {
            // Passing the title makes it override the resource text. The row holds a new
            // ReasonCode built from the same title, status and code, not the instance from the
            // dashboard collection.
            var row = CreateRowViewModel(reasonCode.Status, reasonCode.Title);
            row.ReasonCode = new ReasonCode(reasonCode.Title, row.Status, reasonCode.Code);
            row.IsReasonCode = true;
            Presence.Add(row);
        }

        private void UnloadReasonCodes(ReasonCode reasonCode)
        {
            // Matched by title ignoring case; rows without a reason code are skipped.
            var viewModel = Presence.FirstOrDefault(x => x.IsReasonCode && x.ReasonCode.Title.Equals(reasonCode.Title, StringComparison.OrdinalIgnoreCase));
            // Only the first matching row is removed, so a second row with the same title stays.
            if (viewModel != null)
            {
                Presence.Remove(viewModel);
            }
        }

        /// <summary>
        /// The title falls back to the localized resource for the status when none is given. Busy
        /// and DoNotDisturb share the busy colour, Away and BeRightBack the away colour, and Reset
        /// gets none. Available and any status not listed share one branch that sets a colour only
        /// when there is no title. Example: (Away, "Lunch") gives title Lunch and the away colour,
        /// while (Available, "Lunch") gives Lunch with a null colour.
        /// </summary>
        private MePersonPresenceRowViewModel CreateRowViewModel(Status status, string title = null)
        {
            var row = new MePersonPresenceRowViewModel(status);

            switch (status)
            {
                case Status.Available:
                default:
                    row.StatusTitle = title ?? ResourceService.GetResource("LyncAvailable", CultureInfo.CurrentUICulture);
                    row.StatusColor = title == null ? Colors.AvailableFullColorV8 : null;
                    break;
                case Status.Busy:
                    row.StatusTitle = title ?? ResourceService.GetResource("LyncBusy", CultureInfo.CurrentUICulture);
                    row.StatusColor = Colors.BusyFullColorV8;
                    break;
                case Status.DoNotDisturb:
                    row.StatusTitle = title ?? ResourceService.GetResource("LyncDoNotDisturb", CultureInfo.CurrentUICulture);
                    row.StatusColor = Colors.BusyFullColorV8;
                    break;
                case Status.BeRightBack:
                    row.StatusTitle = title ?? ResourceService.GetResource("LyncBeRightBack", CultureInfo.CurrentUICulture);
                    row.StatusColor = Colors.AwayFullColorV8;
                    break;
                case Status.Away:
                    row.StatusTitle = title ?? ResourceService.GetResource("LyncAway", CultureInfo.CurrentUICulture);
                    row.StatusColor = Colors.AwayFullColorV8;
                    break;
                case Status.Reset:
                    row.StatusTitle = title ?? ResourceService.GetResource("LyncReset", CultureInfo.CurrentUICulture);
                    break;
            }

            return row;
        }

        private void OnReasonCodesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A remove unloads the removed reason codes; any other change without new items,
                // such as a reset, drops the dashboard reason code rows and keeps the rest.
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove && args.OldItems != null)
                {
                    foreach (ReasonCode oldReasonCode in args.OldItems)
                    {
                        UnloadReasonCodes(oldReasonCode);
                    }
                    return;
                }

                if (args.NewItems == null)
                {
                    // Before ConfigureUcc has set the reset row, that field is null and every
                    // reason code row is removed.
                    var reasonCodeRows = Presence.Where(x => x.IsReasonCode && x != _resetReasonCodeRow).ToList();
                    foreach (var reasonCodeRow in reasonCodeRows)
                    {
                        Presence.Remove(reasonCodeRow);
                    }
                    return;
                }

                // Only reached with new items. An Add loads each code unless some row's ReasonCode
                // is == to it. The Remove case here applies only when OldItems was null. Replace
                // and Move actions match neither case and change no rows.
                foreach (ReasonCode reasonCode in args.NewItems)
                {
                    switch (args.Action)
                    {
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                            if (!Presence.Any(x => x.ReasonCode == reasonCode))
                            {
                                LoadReasonCode(reasonCode);
                            }
                            break;
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                            UnloadReasonCodes(reasonCode);
                            break;
                    }
                }
            });
        }
    }
}
