/*
 * Mirrors the call-on-behalf manager's UCC endpoints into a sorted collection of endpoint view
 * models that other threads can change, and keeps the selected and active entry in step with the
 * manager. Initialize has to run first, because it wires the manager's added, removed and
 * active-changed events. After that, those events and the public hooks for agent state, hub
 * timeouts and UCC removal add, drop or re-mark entries, each matched to an existing view model by
 * URI, ignoring case. A list selection goes the other way: it asks the manager to activate the
 * chosen endpoint for the agent's SIP URI. SelectedEndpoint itself is set only from the endpoint
 * the manager reports as active, never directly by the selection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.ViewModel.Ucc;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class DashboardCallOnBehalfViewModel : ObservableRecipient
    {
        
        /// <summary>
        /// Bound to the view through EndpointCollectionView; every add and remove here takes
        /// _uccEndpointsLock.
        /// </summary>
        private readonly ObservableCollection<UccEndpointViewModel> _uccEndpoints;
        private readonly object _uccEndpointsLock = new object();
        private ICallOnBehalfManager _callOnBehalfManager;
        private IIdentityService _identityService;

        private ICollectionView _endpointCollectionView;
        private UccEndpointViewModel _selectedEndpoint;

        public DashboardCallOnBehalfViewModel()
        {
            _log.Debug("ctor", null, ".ctor");
            _uccEndpoints = new ObservableCollection<UccEndpointViewModel>();
            // Registering the lock with WPF lets manager events change the collection off the UI
            // thread, as long as they hold the same lock, which the create and remove helpers do.
            BindingOperations.EnableCollectionSynchronization(_uccEndpoints, _uccEndpointsLock);

            this.SelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(this.OnSelectionChangedCommand);
            this.EndpointCollectionView = CollectionViewSource.GetDefaultView(_uccEndpoints);
            // The sort key is a property path resolved on UccEndpointViewModel, so renaming
            // UccName there silently breaks the ordering.
            this.EndpointCollectionView.SortDescriptions.Add(new SortDescription("UccName", ListSortDirection.Ascending));

            // The registration is weak, so the messenger does not keep this view model alive; the
            // handler only re-raises IsLoggedOn so bindings re-read it.
            WeakReferenceMessenger.Default.Register<DashboardCallOnBehalfViewModel, ClientStateChangedMessage>(this, (r, e) => { r.OnPropertyChanged(nameof(IsLoggedOn)); });
        }

        public ICommand SelectionChangedCommand { get; }

        public ICollectionView EndpointCollectionView
        {
            get     { return _endpointCollectionView; }
            set     { _endpointCollectionView = value; OnPropertyChanged(nameof(EndpointCollectionView)); }
        }

        public UccEndpointViewModel SelectedEndpoint
        {
            get     { return _selectedEndpoint; }
            set     { _selectedEndpoint = value; OnPropertyChanged(nameof(SelectedEndpoint)); }
        }

        /// <summary>
        /// Reads false until Initialize has supplied an identity service.
        /// </summary>
        public bool IsLoggedOn => this._identityService?.IsLoggedOn ?? false;

        /// <summary>
        /// Can be called more than once; the identity service is replaced on every call, but the
        /// manager and its event subscriptions are taken only on the first call, so later manager
        /// arguments are ignored. Each call then adds any endpoints not yet listed (Find skips
        /// duplicates) and re-applies the active one.
        /// </summary>
        public void Initialize(ICallOnBehalfManager callOnBehalfManager, IIdentityService identityService)
        {
            _identityService = identityService ?? throw new ArgumentNullException(nameof(identityService));
            if (_callOnBehalfManager == null)
            {
                _callOnBehalfManager = callOnBehalfManager ?? throw new ArgumentNullException(nameof(callOnBehalfManager));
                _callOnBehalfManager.UccEndpointsAdded += OnEndpointAdded;
                _callOnBehalfManager.UccEndpointsRemoved += OnEndpointRemoved;
                _callOnBehalfManager.ActiveUccEndpointChanged += OnActiveUccEndpointChanged;
            }

            CreateUccEndpointViewModel(_callOnBehalfManager.Endpoints);
            GetActiveEndpoint();
            OnPropertyChanged(nameof(IsLoggedOn));
        }

        public void RemoveUcc(IUccManager uccManager)
        {
            if (uccManager != null)
            {
                // Matches on UccName against the manager's Name, ignoring case, while Find matches
                // on Uri; removal itself then goes through Find.
                var endpoints = _uccEndpoints.Where(u => u.UccEndpoint.UccName.Equals(uccManager.Name, StringComparison.OrdinalIgnoreCase)).Select(u => u.UccEndpoint).ToList();
                RemoveUccEndpointViewModel(endpoints);
            }
        }

        /// <summary>
        /// Only formal state changes are handled. Every endpoint of the named UCC is enabled or
        /// disabled to match Active, and the manager's active endpoint is then re-applied, or the
        /// selection is cleared if none is active.
        /// </summary>
        public void OnAgentStateChanged(string uccName, AgentStateEventArgs agentStateEventArgs)
        {

            if (agentStateEventArgs.Formal)
            {
                try
                {
                    foreach(var endpoint in _uccEndpoints.Where(endpoint => endpoint.UccName.Equals(uccName, StringComparison.OrdinalIgnoreCase)))
                    {
                        endpoint.IsEnabled = agentStateEventArgs.Active;
                    }

                    // Before Initialize, only the enabled flags are updated.
                    if (_callOnBehalfManager == null)
                    {
                        return;
                    }

                    var activeEndpoint = _callOnBehalfManager.Endpoints.FirstOrDefault(e => e.Active);
                    if (activeEndpoint !=null)
                    {
                        OnActiveUccEndpointChanged(this, new ActiveUccEndpointEventArgs(activeEndpoint));
                    }
                    else
                    {
                    // Clearing the selection leaves the IsActive flags of the entries as they
                    // were.
                    SelectedEndpoint = null;
                }


                }
                catch (Exception ex)
                {
                    _log.Error($"{nameof(OnAgentStateChanged)} error", ex, nameof(OnAgentStateChanged));
                }
            }
        }

        /// <summary>
        /// Disconnected and CommandError drop every endpoint the manager knows from the list.
        /// Failed and Timedout re-add them and re-apply the active one. Other states, and any call
        /// before Initialize, do nothing.
        /// </summary>
        public void OnHubConnectionTimedOut(HubConnectionTimedOutEventArgs args)
        {

            if (_callOnBehalfManager == null)
            {
                return;
            }

            switch (args.TimedOutState)
            {
                case HubConnectionTimedOutState.Disconnected:
                case HubConnectionTimedOutState.CommandError:
                    RemoveUccEndpointViewModel(_callOnBehalfManager.Endpoints);
                    break;

                case HubConnectionTimedOutState.Failed:
                case HubConnectionTimedOutState.Timedout:
                    CreateUccEndpointViewModel(_callOnBehalfManager.Endpoints);
                    GetActiveEndpoint();
                    break;
            }
        }

        /// <summary>
        /// Async void, so exceptions from the manager call are caught and logged here, because
        /// nothing awaits this method. Each newly selected item that differs from SelectedEndpoint
        /// starts one activation request. If the client is not logged on, the method returns at
        /// once and skips the remaining items.
        /// </summary>
        private async void OnSelectionChangedCommand(SelectionChangedEventArgs args)
        {
            _log.Debug(nameof(OnSelectionChangedCommand), null, nameof(OnSelectionChangedCommand));

            foreach (var addedEndpoint in args.AddedItems.OfType<UccEndpointViewModel>())
            {
                if (addedEndpoint != this.SelectedEndpoint)
                {
                    if (!this.IsLoggedOn)
                    {
                        _log.Warn("Unable to set active endpoint, because the client is not loggedon", null, nameof(OnSelectionChangedCommand));
                        return;
                    }

                    var endpoint = addedEndpoint;
                    var loginUri = this._identityService.AgentSipUri;
                    
                    try
                    {
                        // Awaited inside the loop, so several added items are activated one after
                        // another, in order.
                        await _callOnBehalfManager.SetActiveEndpointAsync(loginUri, endpoint.UccEndpoint);
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"{nameof(OnSelectionChangedCommand)} {nameof(_callOnBehalfManager.SetActiveEndpointAsync)} error", ex, nameof(OnSelectionChangedCommand));
                    }
                }
            }
        }

        private void OnEndpointAdded(object sender, UccEndpointsEventArgs args)
        {
            _log.Debug(nameof(OnEndpointAdded), null, nameof(OnEndpointAdded));
            CreateUccEndpointViewModel(args.UccEndpoints);
        }

        private void OnEndpointRemoved(object sender, UccEndpointsEventArgs args)
        {
            _log.Debug(nameof(OnEndpointRemoved), null, nameof(OnEndpointRemoved));
            RemoveUccEndpointViewModel(args.UccEndpoints);
        }

        /// <summary>
        /// An endpoint with no matching view model is ignored. Otherwise it becomes
        /// SelectedEndpoint and the only entry with IsActive set, so at most one entry is ever
        /// marked active.
        /// </summary>
        private void OnActiveUccEndpointChanged(object sender, ActiveUccEndpointEventArgs args)
        {
            _log.Debug(nameof(OnActiveUccEndpointChanged), null, nameof(OnActiveUccEndpointChanged));
            try
            {
                var uccEndpoint = args.UccEndpoint;
                var endpoint = Find(uccEndpoint);

                if (endpoint == null)
                {
                    return;
                }

                SelectedEndpoint = endpoint;
                foreach (var en in _uccEndpoints.Where(en => en.IsActive && en != SelectedEndpoint))
                {
                    en.IsActive = false;
                }
                SelectedEndpoint.IsActive = true;
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(OnActiveUccEndpointChanged)} error", ex, nameof(OnActiveUccEndpointChanged));
            }
        }

        /// <summary>
        /// Endpoints already listed under the same Uri are skipped, so repeated calls from
        /// Initialize and timeouts add no duplicates. An exception ends the loop and is logged;
        /// endpoints after the failing one are not added.
        /// </summary>
        private void CreateUccEndpointViewModel(System.Collections.Generic.IEnumerable<IUccEndpoint> endpoints)
        {
            try
            {
                foreach (var uccEndpoint in endpoints)
                {
                    var endpoint = Find(uccEndpoint);

                    if (endpoint == null)
                    {
                        lock (_uccEndpointsLock)
                        {
                            _uccEndpoints.Add(new UccEndpointViewModel(uccEndpoint));
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                _log.Error($"{nameof(CreateUccEndpointViewModel)} error", ex, nameof(CreateUccEndpointViewModel));
            }
        }

        private void RemoveUccEndpointViewModel(IEnumerable<IUccEndpoint> endpoints)
        {
            try
            {
                foreach (var uccEndpoint in endpoints)
                {
                    var endpoint = Find(uccEndpoint);

                    if (endpoint != null)
                    {
                        lock (_uccEndpointsLock)
                        {
                            _uccEndpoints.Remove(endpoint);
                        }
                    }
                }

                // The view is refreshed on the UI thread; Dispatcher.Invoke blocks the calling
                // thread until the refresh finishes.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    EndpointCollectionView.Refresh();
                });
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(RemoveUccEndpointViewModel)} error", ex, nameof(RemoveUccEndpointViewModel));
            }
        }

        /// <summary>
        /// Returns the first view model whose Uri equals the endpoint's, ignoring case, or null
        /// when none matches.
        /// </summary>
        private UccEndpointViewModel Find(Client.Interface.Ucc.IUccEndpoint uccEndpoint)
        {
            var endpoint = _uccEndpoints.FirstOrDefault(vm => vm.Uri.Equals(uccEndpoint.Uri, StringComparison.OrdinalIgnoreCase));
            return endpoint;
        }

        /// <summary>
        /// Needs _callOnBehalfManager to be set; both callers reach this only after Initialize has
        /// stored it.
        /// </summary>
        private void GetActiveEndpoint()
        {
            var activeEndpoint = _callOnBehalfManager.Endpoints.FirstOrDefault(e => e.Active);
            if (activeEndpoint != null)
            {
                OnActiveUccEndpointChanged(this, new ActiveUccEndpointEventArgs(activeEndpoint));
            }
        }

        private static readonly Logger _log = new Logger(nameof(DashboardCallOnBehalfViewModel), false);
    }
}
