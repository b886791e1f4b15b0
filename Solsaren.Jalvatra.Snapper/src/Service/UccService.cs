/*
 * Creates UCC managers through the core, wraps each one and relays its timeout, state and
 * display-name events to callbacks registered on this service. CreateUccManager builds a manager
 * with the current security message, subscribes to its events, adds it to the core and stores a
 * wrapper. RemoveUccManager undoes that and notifies removal callbacks. Managers discovered under
 * a wrapped manager arrive through the core service and are kept inside that wrapper, so name
 * lookups search wrapped managers first and then discovered ones. Agent logon and logoff results
 * become header notifications on the weak-reference messenger, and feedback on a
 * "ConfirmAgentLogout" notification sends a second logoff.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Core;
using Solsaren.Jalvatra.Snapper.Interface;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Interface.Service;
using Solsaren.Jalvatra.Snapper.Messages;
using CommonGenericSMessage = Solsaren.Jalvatra.Generic.SecurityMessage;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Snapper.Model;
using System.Threading;

namespace Solsaren.Jalvatra.Snapper.Service
{
    public class UccService : IUccService
    {

        private static readonly Generic.Logger _log = new("UccService", false);

        private readonly Client.Core.Core _core;
        private readonly IIdentityService _identityService;
        private readonly Solsaren.Jalvatra.Snapper.Interface.Service.ISecurityService _securityService;

        /// <summary>
        /// Callback lists filled by the Register methods and run in registration order. This class
        /// offers no way to remove an entry, and registering the same action twice makes it run
        /// twice.
        /// </summary>
        private readonly List<Action<IUccManager>> _changeActions;
        private readonly List<Action<IUccManager>> _removeActions;
        private readonly List<Action<HubConnectionTimedOutEventArgs>> _actionsHubConnectionTimedOut;
        private readonly List<Action<object, StateChangedEventArgs>> _actionsUccManagerStateChanged;
        private readonly List<Action<UccDisplayNameEventArgs>> _actionsUccDisplayNameChanged;
        /// <summary>
        /// One wrapper per manager created through CreateUccManager. Discovered managers live
        /// inside their parent's wrapper, not in this list.
        /// </summary>
        private readonly List<IUccManagerWrapper> _uccManagerWrappers;

        #region Constructor
        public UccService(Client.Core.Core core)
        {
            _log.Debug("ctor");

            _core = core ?? throw new ArgumentNullException(nameof(core));

            _changeActions = new List<Action<IUccManager>>();
            _removeActions = new List<Action<IUccManager>>();
            _actionsHubConnectionTimedOut = new List<Action<HubConnectionTimedOutEventArgs>>();
            _actionsUccManagerStateChanged = new List<Action<object, StateChangedEventArgs>>();
            _actionsUccDisplayNameChanged = new List<Action<UccDisplayNameEventArgs>>();

            _uccManagerWrappers = new List<IUccManagerWrapper>();

            // Lets the user's answer to a confirm-logout notification come back to
            // HeaderNotificationFeedbackAction.
            WeakReferenceMessenger.Default.Register<HeaderNotificationFeedbackMessage>(this, HeaderNotificationFeedbackAction);

            // Discovery results from any manager reach OnDiscoveredUccManager through this
            // registration.
            Ioc.Default.GetRequiredService<CoreService>().RegisterDiscoverdUccManager(OnDiscoveredUccManager);

            // The identity service is resolved after both handlers are registered. IsLoggedOn
            // tolerates a null service, so a handler that fires before this line treats the client
            // as signed out.
            _identityService = Ioc.Default.GetRequiredService<IIdentityService>();

            _securityService = Ioc.Default.GetRequiredService<Interface.Service.ISecurityService>();
        }
        #endregion

        #region Public Properties
        public string CurrentUccName { get; private set; }
        #endregion

        #region Private Properties
        private bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

        /// <summary>
        /// Gives an empty address when signed out. Callers that send the address check IsLoggedOn
        /// first.
        /// </summary>
        private string AgentSipAddress => IsLoggedOn ? _identityService.AgentSipUri : string.Empty;
        #endregion

        #region Public Methods
        public void RegisterOnUccChanged(Action<IUccManager> action)
        {
            _changeActions.Add(action);
        }
        public void RegisterOnUccRemoved(Action<IUccManager> action)
        {
            _removeActions.Add(action);
        }
        public void RegisterHubConnectionTimedOut(Action<HubConnectionTimedOutEventArgs> action)
        {
            _actionsHubConnectionTimedOut.Add(action);
        }

        public void RegisterUccManagerStateChanged(Action<object, StateChangedEventArgs> action)
        {
            _actionsUccManagerStateChanged.Add(action);
        }

        public void RegisterUccManagerUccDisplayNameChanged(Action<UccDisplayNameEventArgs> action)
        {
            _actionsUccDisplayNameChanged.Add(action);
        }

        /// <summary>
        /// Does nothing when signed out. A null manager sets CurrentUccName to empty and is still
        /// passed to the core and to every callback. An exception from the core or any callback is
        /// logged and swallowed, and callbacks after the throwing one are skipped.
        /// </summary>
        public void OnUccChanged(IUccManager uccManager)
        {
            try
            {
                _log.Debug(nameof(OnUccChanged));

                if (!IsLoggedOn)
                    return;

                CurrentUccName = uccManager?.Name ?? string.Empty;
                _core.UccChanged(CurrentUccName);

                foreach (var action in _changeActions)
                {
                    action(uccManager);
                }

            }
            catch (Exception ex)
            {
                _log.Error(nameof(OnUccChanged) + " error", ex);
            }
        }

        /// <summary>
        /// The manager must not be null, because its Name is read for logging before any check.
        /// Only FormalActive and FormalInactive reach the server.
        /// </summary>
        public async Task<AgentStateEventCallback> ChangeAgentState(IUccManager uccManager, AgentState agentState)
        {
            _log.Info($"ChangeAgentState on {uccManager.Name} to state {agentState}");

            if (!IsLoggedOn)
            {
                _log.Warn("Unable to change agent state, because the client is not loggedon");

                return null;
            }

            AgentStateEventCallback returnAgentStateEvent;
            if (agentState == AgentState.FormalActive)
            {
                // Passes false as the second argument. The logoff triggered from a confirm-logout
                // notification passes true.
                returnAgentStateEvent = await uccManager.AgentLogonAsync(AgentSipAddress, false);
                return ProcessAgentStateEventCallback(returnAgentStateEvent, uccManager);
            }
            else if (agentState == AgentState.FormalInactive)
            {
                returnAgentStateEvent = await uccManager.AgentLogoffAsync(AgentSipAddress, false);
                return ProcessAgentStateEventCallback(returnAgentStateEvent, uccManager);
            }
            // States other than FormalActive and FormalInactive are not sent to the server and give null,
            // as does being signed out.
            return null;
        }

        /// <summary>
        /// When there is no security token manager, the manager is created with a null security
        /// message.
        /// </summary>
        public IUccManager CreateUccManager(UccManagerInfo uccManagerInfo, CancellationToken token)
        {
            CommonGenericSMessage securityMessage = null;
            if (_securityService.SecurityTokenManager != null)
                securityMessage = _securityService.SecurityTokenManager.GetCurrent();

            var uccManager = _core.CreateUccManager(uccManagerInfo, token, securityMessage);

            // A cancelled token returns the new manager without event subscriptions, core
            // registration or wrapper, so FindUccManager and the other name lookups will not find
            // it.
            if (token.IsCancellationRequested)
                return uccManager;

            // These three subscriptions are removed again in RemoveUccManager.
            uccManager.HubConnectionTimedOutEvent += OnHubConnectionTimedOut;
            uccManager.StateChanged += OnUccManagerStateChanged;
            uccManager.UccDisplayNameChangedEvent += OnUccDisplayNameChanged;

            _core.AddUccManager(uccManager);

            var uccManagerWrapper = new UccManagerWrapper(_core, uccManager);
            _uccManagerWrappers.Add(uccManagerWrapper);

            return uccManager;
        }

        public Task GetCallOnBehalfEndpoints(IUccManager uccManager)
        {
            var wrapper = FindUccManagerWrapper(uccManager.Name);

            if (wrapper != null)
                return wrapper.GetCallOnBehalfEndpoints();

            // An unknown name gives an already completed task instead of an error.
            return Task.FromResult(0);
        }

        public void AddUccManager(IUccManager uccManager)
        {
            _core.AddUccManager(uccManager);
        }

        /// <summary>
        /// With no wrapper, or with visibilityToggle set, the wrapper and its discovered managers
        /// are kept. Only the manager itself is reported, unsubscribed and removed from the core.
        /// </summary>
        public void RemoveUccManager(IUccManager uccManager, bool visibilityToggle = false)
        {
            var wrapper = FindUccManagerWrapper(uccManager.Name);

            if (wrapper != null && !visibilityToggle)
            {
                foreach (var action in _removeActions)
                {
                    foreach (var discoveredUccManager in wrapper.DiscoveredUccManagers)
                    {
                        action(discoveredUccManager);
                    }
                }

                wrapper.RemoveDiscoveredUccManagers();

                _uccManagerWrappers.Remove(wrapper);
            }

            foreach (var action in _removeActions)
            {
                action(uccManager);
            }

            uccManager.HubConnectionTimedOutEvent -= OnHubConnectionTimedOut;
            uccManager.StateChanged -= OnUccManagerStateChanged;
            uccManager.UccDisplayNameChangedEvent -= OnUccDisplayNameChanged;

            _core.RemoveUccManager(uccManager);
        }

        /// <summary>
        /// Expects the name to resolve to a wrapper. Each discovered manager's display-name
        /// handler, added in OnDiscoveredUccManager, is detached before the list is cleared.
        /// </summary>
        public void RemoveDiscoveredUccManagers(IUccManager uccManager)
        {
            var wrapper = FindUccManagerWrapper(uccManager.Name);

            foreach (var discoveredUccManager in wrapper.DiscoveredUccManagers)
            {
                discoveredUccManager.UccDisplayNameChangedEvent -= OnUccDisplayNameChanged;
            }

            wrapper.RemoveDiscoveredUccManagers();
        }

        public async Task Register(IUccManager uccManager)
        {
            var wrapper = FindUccManagerWrapper(uccManager.Name);

            // An unknown name is ignored.
            if (wrapper != null)
                await wrapper.UccManagerRegister();

        }
        /// <summary>
        /// Does nothing when signed out. The name must resolve to a wrapper.
        /// </summary>
        public async Task Discover(IUccManager uccManager)
        {
            if (!IsLoggedOn)
                return;

            var wrapper = FindUccManagerWrapper(uccManager.Name);

            await wrapper.Discover(AgentSipAddress);
        }

        /// <summary>
        /// Matches names case-insensitively. A wrapper's own manager is tried first, then each
        /// wrapper's discovered managers, so the name of a discovered manager returns its parent
        /// wrapper. A null name matches nothing and returns null.
        /// </summary>
        public IUccManagerWrapper FindUccManagerWrapper(string name)
        {
            var wrapper = _uccManagerWrappers.FirstOrDefault(m => m.UccManager.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (wrapper == null)
            {
                foreach (var w in _uccManagerWrappers)
                {
                    var discovered = w.DiscoveredUccManagers.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (discovered != null)
                        return w;
                }
            }
            return wrapper;
        }

        /// <summary>
        /// Uses the same search as FindUccManagerWrapper, but a match among discovered managers
        /// returns that discovered manager itself, not its parent.
        /// </summary>
        public IUccManager FindUccManager(string name)
        {
            var wrapper = _uccManagerWrappers.FirstOrDefault(m => m.UccManager.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (wrapper == null)
            {
                foreach (var w in _uccManagerWrappers)
                {
                    var discovered = w.DiscoveredUccManagers.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (discovered != null)
                        return discovered;
                }
            }
            return wrapper?.UccManager;
        }
        #endregion
        #region Private methods
        private async void HeaderNotificationFeedbackAction(object recipient, HeaderNotificationFeedbackMessage message)
        {
            _log.Debug(nameof(HeaderNotificationFeedbackAction));

            var notificationSource = (NotificationSource)message.Target;
            // Only sources named "ConfirmAgentLogout" are handled. ProcessAgentStateEventCallback
            // gives a source that name only when the server's feedback setting was Confirm.
            if (message == null || notificationSource == null || !notificationSource.Name.Equals("ConfirmAgentLogout", StringComparison.OrdinalIgnoreCase))
                return;

            var uccManager = this.FindUccManager(notificationSource.UCCName);
            if (uccManager == null)
                return;

            // This logoff runs only while still signed in, and it uses the manager whose name the
            // notification carried.
            if (IsLoggedOn)
                await uccManager.AgentLogoffAsync(AgentSipAddress, true);
        }

        /// <summary>
        /// A null callback passes through as null. Each message with text other than the empty
        /// string sends one header notification. A null Text passes the filter, and the
        /// notification then shows "".
        /// </summary>
        private AgentStateEventCallback ProcessAgentStateEventCallback(AgentStateEventCallback agentStateEvent, IUccManager uccManager)
        {
            if (agentStateEvent == null)
                return null;

            foreach (var message in agentStateEvent.Messages.Where(x => x.Text != string.Empty))
            {

                // Information messages map to an Information notification, and every other message
                // type maps to Confirm.
                var messageType = Client.GUI.Components.Enum.NotificationType.Confirm;
                if (message.Type == MessageType.Information)
                    messageType = Client.GUI.Components.Enum.NotificationType.Information;

                message.Text = TranslateMessageText(message, agentStateEvent);

                // Only a Confirm feedback setting names the source "ConfirmAgentLogout", so only
                // those notifications lead back to a second logoff. Other notifications get an
                // empty source name.
                var source = new NotificationSource(agentStateEvent.FeedbackSettingUsed == FeedbackType.Confirm ? "ConfirmAgentLogout" : string.Empty, uccManager.Name);
                var notification = new HeaderNotificationMessage(messageType, message.Text ?? "", ChangeActionType.None, source);

                WeakReferenceMessenger.Default.Send(notification);

                _log.Debug($"ProcessAgentStateEventCallback {message.Text}");

            }
            return agentStateEvent;
        }

        /// <summary>
        /// The code "AgentAlreadyInactive" always gets a fixed localized text. Text that is null or
        /// has no colon is returned unchanged.
        /// </summary>
        private string TranslateMessageText(Client.Interface.Ucc.Message message, AgentStateEventCallback agentStateEvent)
        {
            if (message.Code == "AgentAlreadyInactive")
                return global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Service_ConfirmButton_Message_AgentAlreadyInactive", CultureInfo.CurrentUICulture);

            if (message.Text == null || !message.Text.Contains(':'))
                return message.Text;

            const char separator = ':';
            var separators = new char[] { separator, '.' };
            // The text is split on both ':' and '.', and the second piece is kept. For example,
            // "Logoff:Queue busy. Retry" splits into "Logoff", "Queue busy" and " Retry", which
            // gives "Queue busy". A '.' before the colon shifts which piece comes second.
            var confirmationReason = message.Text.Split(separators)[1];

            switch (agentStateEvent.FeedbackSettingUsed)
            {
                case FeedbackType.Request:
                    var announcementWarning = global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Service_ConfirmButton_Message_Warning", CultureInfo.CurrentUICulture);
                    return announcementWarning + confirmationReason;
                // For Confirm, the result is the confirmation text, then the reason, then ". ",
                // then the stop-confirmation text. The other cases only put a prefix before the
                // reason.
                case FeedbackType.Confirm:
                    var announcementConfirmation = global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Service_ConfirmButton_Message_Confirmation", CultureInfo.CurrentUICulture);
                    var stopConfirmation = global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Service_ConfirmButton_Message_StopConfirmation", CultureInfo.CurrentUICulture);
                    return announcementConfirmation + confirmationReason + ". " + stopConfirmation;
                case FeedbackType.Error:
                    var announcementError = global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Service_ConfirmButton_Message_Error", CultureInfo.CurrentUICulture);
                    return announcementError + confirmationReason;
                default:
                    return message.Text;
            }

        }

        /// <summary>
        /// The sender must be an IUccManager. An empty result is logged and ignored.
        /// </summary>
        private void OnDiscoveredUccManager(object sender, DiscoveredUccManager args)
        {
            var uccManager = (IUccManager)sender;
            _log.Info($"OnDiscoveredUccManager {uccManager.Name}");

            if (!args.UccManagers.Any())
            {
                _log.Info("No new ucc discovered");
                return;
            }

            var uccManagerWrapper = _uccManagerWrappers.FirstOrDefault(u => u.UccManager.Name.Equals(uccManager.Name, StringComparison.OrdinalIgnoreCase));

            // Results for a manager without a wrapper are dropped. This covers a manager created
            // with a cancelled token or one added only through AddUccManager.
            if (uccManagerWrapper != null)
            {
                foreach (var discoveredUcc in args.UccManagers)
                {
                    discoveredUcc.UccDisplayNameChangedEvent += OnUccDisplayNameChanged;
                }

                // Duplicates are not checked, so a repeated discovery appends the same managers
                // again and subscribes their handler again.
                uccManagerWrapper.DiscoveredUccManagers.AddRange(args.UccManagers);
            }
        }

        /// <summary>
        /// Passes only the event arguments on. The sender is dropped, unlike in
        /// OnUccManagerStateChanged.
        /// </summary>
        private void OnHubConnectionTimedOut(object sender, HubConnectionTimedOutEventArgs args)
        {
            foreach (var action in _actionsHubConnectionTimedOut)
            {
                action(args);
            }
        }

        private void OnUccManagerStateChanged(object sender, StateChangedEventArgs args)
        {
            foreach (var action in _actionsUccManagerStateChanged)
            {
                action(sender, args);
            }
        }

        /// <summary>
        /// This handler serves both wrapped managers and discovered ones. Callbacks get only the
        /// arguments, not the sender.
        /// </summary>
        private void OnUccDisplayNameChanged(object sender, UccDisplayNameEventArgs args)
        {
            foreach (var action in _actionsUccDisplayNameChanged)
            {
                action(args);
            }
        }
        #endregion
    }
}
