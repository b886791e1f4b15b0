/*
 * Keeps the UCC list shown in the UI in step with managers being added and removed and with
 * service events. It tracks which entry is selected and stores that entry's name in the preferred
 * configuration module under the "SelectedUcc" key. The constructor resolves the configuration
 * service from Ioc.Default, so the container must be set up first. Initialize must then receive a
 * UccService before anything reaches ChangeUcc or ToggleStartAction, because both use _uccService.
 * Every change of selection goes through ChangeUcc, which sets SelectedUcc, tells the service and
 * can commit the name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Exceptions;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Solsaren.Jalvatra.Snapper.Messages;
using Properties = Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Service;
using UccRole = Solsaren.Jalvatra.Client.GUI.Components.Enum.UccRole;
using AgentState = Solsaren.Jalvatra.Client.GUI.Components.Enum.AgentState;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class UccSelectionViewModel : ObservableRecipient
    {
        /// <summary>
        /// One configuration key serves two purposes: it supplies the visible and enabled flags for
        /// SelectedUcc and it holds the stored UCC name.
        /// </summary>
        private const string UCCSELECTION = "SelectedUcc";
        private static readonly Logger _log = new Logger(nameof(UccSelectionViewModel));
        private readonly IConfigurationService _configurationService;
        private readonly ConfigModule _preferedConfig;

        private UccService _uccService;
        /// <summary>
        /// Guards UccCollection. Every add and remove happens under this lock, and every read goes
        /// through SnapshotUccCollection.
        /// </summary>
        private readonly object _uccCollectionLock = new object();

        public UccSelectionViewModel()
            : base()
        {
            _log.Debug("ctor");

            _configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();
            _preferedConfig = _configurationService.PreferedModule;

            UccCollection = new ObservableCollection<UccViewModel>();
            // WPF takes this same lock whenever it reads the collection for bindings. For that
            // reason, changes made from any thread must hold _uccCollectionLock.
            BindingOperations.EnableCollectionSynchronization(UccCollection, _uccCollectionLock);

            // Value starts out null and is filled later by OnUccManagerAdded or ChangeUcc. The
            // user visibility and enabled flags are read once here from the stored setting.
            SelectedUcc = new SettingItemViewModel(typeof(UccViewModel), false)
            {
                IsUserVisible = _preferedConfig.Value(UCCSELECTION).Visible,
                IsUserEnabled = _preferedConfig.Value(UCCSELECTION).Enabled,
            };

            // ToggleStartCommand expects the UccViewModel as its command parameter.
            // SelectionChangedCommand expects the SelectionChangedEventArgs raised by the
            // selector.
            ToggleStartCommand = new RelayCommand<UccViewModel>(ToggleStartAction);
            SelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(OnSelectionChangedCommand);
        }

        public System.Windows.Input.ICommand ToggleStartCommand { get; }
        public System.Windows.Input.ICommand SelectionChangedCommand { get; }

        public ObservableCollection<UccViewModel> UccCollection { get; }

        public SettingItemViewModel SelectedUcc { get; set; }

        /// <summary>
        /// A null service throws ArgumentNullException before any handler is registered. After
        /// that, the timeout, state and display-name events of the service update the listed
        /// entries.
        /// </summary>
        public void Initialize(UccService uccService)
        {
            _log.Debug("Initialize");

            _uccService = uccService ?? throw new ArgumentNullException(nameof(uccService));
            if (_uccService != null)
            {
                _uccService.RegisterHubConnectionTimedOut(OnHubConnectionTimedOutEvent);
                _uccService.RegisterUccManagerStateChanged(OnUccManagerStateChanged);
                _uccService.RegisterUccManagerUccDisplayNameChanged(OnUccManagerUccDisplayNameChanged);
            }
        }

        /// <summary>
        /// Sets the initial selection only while nothing is selected yet. With no stored name, the
        /// first manager added becomes selected and its name is saved. With a stored name, only the
        /// manager whose Name matches it exactly, case included, is selected, and the configuration
        /// is left unchanged. Example: stored "B", managers added A then B: A is listed but not
        /// selected, and B is selected when it arrives. If no name ever matches, the selection
        /// stays null until the user picks one.
        /// </summary>
        internal void OnUccManagerAdded(IUccManager uccManager)
        {
            var viewModel = CreateUccViewModel(uccManager);

            // Initial selection
            if (SelectedUcc.Value == null)
            {
                // Nothing stored in settings, initialize with ucc in first configuration
                if (_preferedConfig.Value(UCCSELECTION)?.Value == null)
                {
                    SelectedUcc.Value = viewModel;
                    ChangeUcc(viewModel, true);
                }
                // Doesn't matter if ucc has been changed since!
                else if (viewModel.Name == _preferedConfig.Value(UCCSELECTION).Value)
                {
                    SelectedUcc.Value = viewModel;
                    ChangeUcc(viewModel, false);
                }
            }

            // The item is added after ChangeUcc, so the service hears of the selection before the
            // entry appears in the list.
            lock (_uccCollectionLock)
            {
                UccCollection.Add(viewModel);
            }
        }

        /// <summary>
        /// Finds the entry by UccManager.Equals. If the removed entry was selected and others
        /// remain, the first remaining entry becomes selected and is saved. If the list is now
        /// empty, the selection is cleared and null is saved. Removing an entry that was not
        /// selected leaves the selection alone.
        /// </summary>
        internal void OnUccManagerRemoved(IUccManager uccManager)
        {
            var itemToRemove = SnapshotUccCollection().FirstOrDefault(vm => vm.UccManager.Equals(uccManager));
            // Emptiness is read inside the lock, so the choice below matches the collection as it
            // was right after the removal.
            bool wasUccCollectionEmpty;
            lock (_uccCollectionLock)
            {
                UccCollection.Remove(itemToRemove);
                wasUccCollectionEmpty = !UccCollection.Any();
            }

            if (!wasUccCollectionEmpty)
            {
                if (itemToRemove.Equals(SelectedUcc.Value))
                {
                    itemToRemove = SnapshotUccCollection().FirstOrDefault();
                    ChangeUcc(itemToRemove, true);
                }
            }
            else
            {
                SelectedUcc.Value = null;
                ChangeUcc(null, wasUccCollectionEmpty);
            }
        }

        /// <summary>
        /// Matches the manager name case-insensitively. Events for an unknown name are ignored.
        /// </summary>
        internal void OnAgentStateChanged(string uccName, AgentStateEventArgs args)
        {
            var viewmodel = SnapshotUccCollection().FirstOrDefault(vm => vm.UccManager.Name.Equals(uccName, StringComparison.OrdinalIgnoreCase));

            if (viewmodel == null)
            {
                return;
            }

            var agentActive = args.Active;
            var uccRole = GetRole(args.UccRole);

            // Example: Formal=false, Active=false and the role flags include CallCenterAgent.
            // agentActive becomes true, so the result is InformalActive, or FormalActive if the
            // button is still locked.
            if (!args.Formal)
            {
                // always active if formal or call center agent
                if (uccRole == UccRole.Formal || uccRole == UccRole.CallCenterAgent)
                {
                    agentActive = true;
                }
            }

            // Passing the view model means a button still locked by ToggleStartAction forces the
            // formal state. The unlock that follows then ends that lock before the 10-second timer
            // does.
            viewmodel.AgentState = CreateAgentState(args.Formal, agentActive, viewmodel);
            viewmodel.Role = uccRole;
            viewmodel.IsAgentStateButtonLocked = false;
        }

        /// <summary>
        /// A null view model is allowed: the service receives a null manager, and with updateconfig
        /// a null name is stored and committed.
        /// </summary>
        internal void ChangeUcc(UccViewModel viewmodel, bool updateconfig = false)
        {
            SelectedUcc.Value = viewmodel;

            var uccManager = viewmodel?.UccManager;
            _uccService.OnUccChanged(uccManager);

            if (updateconfig)
            {
                _preferedConfig.Value(UCCSELECTION).Value = viewmodel?.Name;
                _preferedConfig.Commit();
            }
        }

        /// <summary>
        /// Copies the collection under the lock, so callers can iterate without the collection
        /// changing underneath them. The copy may be out of date by the time it is used.
        /// </summary>
        private List<UccViewModel> SnapshotUccCollection()
        {
            lock (_uccCollectionLock)
            {
                return UccCollection.ToList();
            }
        }

        /// <summary>
        /// Builds the entry from the manager's current formal and active flags and its role. No
        /// view model is passed, so the button-lock override does not apply. AttendantHub and
        /// DashboardHub are left unset.
        /// </summary>
        private static UccViewModel CreateUccViewModel(IUccManager uccManager)
        {
            var agentStateValue = CreateAgentState(uccManager.Formal, uccManager.Active);
            var roleValue = GetRole(uccManager.Role);

            return new UccViewModel(uccManager)
            {
                Name = uccManager.Name,
                DisplayName = uccManager.DisplayName,
                AgentState = agentStateValue,
                Role = roleValue,
            };
        }

        /// <summary>
        /// Maps two flags onto four states. A locked button forces formal. Example: formal=false,
        /// active=true, locked → FormalActive; not locked → InformalActive.
        /// </summary>
        private static AgentState CreateAgentState(bool formal, bool active, UccViewModel viewModel = null)
        {
            formal = viewModel != null && viewModel.IsAgentStateButtonLocked ? true : formal;

            AgentState agentState;
            if (formal)
            {
                agentState = active ? AgentState.FormalActive : AgentState.FormalInactive;
            }
            else
            {
                agentState = active ? AgentState.InformalActive : AgentState.InformalInactive;
            }

            return agentState;
        }

        /// <summary>
        /// The flags are checked in priority order, CallCenterAgent, then Formal, then Informal.
        /// Example: Formal|CallCenterAgent gives CallCenterAgent. If none of the three is set, the
        /// result is None.
        /// </summary>
        private static UccRole GetRole(Client.Interface.Ucc.UccRole roles)
        {
            var role = UccRole.None;

            if (roles.HasFlag(Client.Interface.Ucc.UccRole.CallCenterAgent))
            {
                role = UccRole.CallCenterAgent;
            }
            else if (roles.HasFlag(Client.Interface.Ucc.UccRole.Formal))
            {
                role = UccRole.Formal;
            }
            else if (roles.HasFlag(Client.Interface.Ucc.UccRole.Informal))
            {
                role = UccRole.Informal;
            }

            return role;
        }

        /// <summary>
        /// Because this is async void, no caller sees its exceptions, so both catch blocks below
        /// handle them here. Only FormalActive and FormalInactive send a request. Informal states
        /// send nothing and leave the button locked until the timer or an agent-state event clears
        /// it.
        /// </summary>
        private async void ToggleStartAction(UccViewModel ucc)
        {
            // get this state BEFORE UI changes
            var agentStateValue = ucc.AgentState;
            // disable BEFORE UI changes
            ucc.IsAgentStateButtonLocked = true;

            try
            {
                AgentStateEventCallback callback = null;

                if (agentStateValue == AgentState.FormalActive)
                {
                    // send command to go into idle state
                    callback = await _uccService.ChangeAgentState(ucc.UccManager, AgentState.FormalInactive);
                }
                else if (agentStateValue == AgentState.FormalInactive)
                {
                    // send command to become active
                    callback = await _uccService.ChangeAgentState(ucc.UccManager, AgentState.FormalActive);
                }

                // callback is only required if unhandled updates through websockets might not handled
                if (callback != null)
                {
                    // The button is still locked at this point, so the state is forced to formal
                    // whatever IsFormal reports. The lock stays until OnAgentStateChanged or the
                    // timer clears it.
                    ucc.AgentState = CreateAgentState(callback.IsFormal, callback.IsStarted, viewModel: ucc);
                }
            }
            catch (AgentStateException e)
            {
                // only notify user, disabled of button has to be handled in callback
                _log.Error(nameof(ToggleStartAction), e);
                // An AgentStateException raises a Critical notification. The language requires
                // this more specific catch to come before the general one below.
                var message = new HeaderNotificationMessage(
                    NotificationType.Critical,
                    Properties.Resources.Service_GetAgentStateFailed,
                    ChangeActionType.None);
                // Goes to whichever recipients are registered for HeaderNotificationMessage on the
                // default messenger.
                WeakReferenceMessenger.Default.Send(message);
            }
            // show warning if an exception occurs - command must work as supposed
            catch (Exception e)
            {
                _log.Error(nameof(ToggleStartAction), e);
                // Any other failure raises only a Warning notification, with the change-failed
                // text.
                var message = new HeaderNotificationMessage(
                    NotificationType.Warning,
                    Properties.Resources.Service_ChangeAgentStateFailed,
                    ChangeActionType.None);
                WeakReferenceMessenger.Default.Send(message);
            }
        }

        /// <summary>
        /// Ignores removed items. For each added UccViewModel, the selection is changed and saved
        /// only when its Name differs case-insensitively from the current one, so reselecting the
        /// same entry does not rewrite the configuration.
        /// </summary>
        private void OnSelectionChangedCommand(SelectionChangedEventArgs args)
        {
            _log.Debug("OnSelectionChangedCommand");

            foreach (var item in args.AddedItems.OfType<UccViewModel>())
            {
                if (SelectedUcc.Value == null || !SelectedUcc.GetConvertedValue<UccViewModel>().Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                {
                    ChangeUcc(item, true);
                }
            }
        }

        /// <summary>
        /// Removes a "/signalr/" segment so the URL can be compared with the service URLs held by
        /// each manager. Example: "base/signalr/" becomes "base". A URL that contains "signalr"
        /// without both slashes is left as it is.
        /// </summary>
        private void OnHubConnectionTimedOutEvent(HubConnectionTimedOutEventArgs args)
        {
            var url = args.Url;
            if (args.Url.Contains("signalr"))
            {
                // url must not contain /signalr/ see: UccManager or DashboardService
                url = url.Replace("/signalr/", string.Empty);
            }

            foreach (var ucc in SnapshotUccCollection())
            {
                // look if the established url matches with set urls
                if (ucc.UccManager.DashboardServiceUrl.Equals(url, StringComparison.OrdinalIgnoreCase) ||
                    ucc.UccManager.AttendantServiceUrl.Equals(url, StringComparison.OrdinalIgnoreCase))
                {
                    // Called and Closed show the disconnected text, which ConnectionState wraps in
                    // parentheses and marks as disconnected. Every other state clears it.
                    switch (args.TimedOutState)
                    {
                        case HubConnectionTimedOutState.Called:
                        case HubConnectionTimedOutState.Closed:
                            ucc.ConnectionState = Properties.Resources.Service_Disconnected;
                            break;

                        case HubConnectionTimedOutState.Unknown:
                        case HubConnectionTimedOutState.Reconnection:
                        default:
                            ucc.ConnectionState = string.Empty;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Only BadCredentials and Exception change anything: BadCredentials shows its text and
        /// Exception clears it. The sender's type decides which URL is compared. Senders of any
        /// other type are ignored.
        /// </summary>
        private void OnUccManagerStateChanged(
            object sender,
            Client.Interface.StateChangedEventArgs args)
        {
            // foreach ucc manager viewmodel of connection
            foreach (var ucc in SnapshotUccCollection())
            {
                // if connection is initiated by dashboard service
                if (sender is IDashboardService dashboardService)
                {
                    if ((args.NewState == State.BadCredentials || args.NewState == State.Exception)
                        && dashboardService.Url.Equals(ucc.UccManager.DashboardServiceUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        ucc.ConnectionState = args.NewState == State.BadCredentials ? Properties.Resources.Service_BadCredentials : string.Empty;
                    }
                }
                else if (sender is IAttendantService attendantService)
                {
                    if (args.NewState == State.BadCredentials || args.NewState == State.Exception)
                    {
                        if (attendantService.Url.Equals(ucc.UccManager.AttendantServiceUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            ucc.ConnectionState = args.NewState == State.BadCredentials ? Properties.Resources.Service_BadCredentials : string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The entry is matched on the view model's Name, case-insensitively. A name that is not
        /// found changes nothing.
        /// </summary>
        private void OnUccManagerUccDisplayNameChanged(
            UccDisplayNameEventArgs args)
        {
            var item = SnapshotUccCollection().FirstOrDefault(x => x.Name.Equals(args.UccName, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                item.DisplayName = args.UccDisplayName;
            }
        }
    }
}
