/*
 * Tracks the logged-in agent for one chosen contact centre manager: it pushes the agent's own
 * availability to that manager, counts agents by presence, and forwards agent add and remove
 * events to registered callbacks. ConfigureUcc must be called first, because it stores the
 * manager, binds to that manager's configuration group and makes a first push. Availability
 * changes of the identity service's own contact, the ActiveReady client state and edits to the
 * IsUpdateAgentPresence setting all lead back into UpdateAgentPresenceAsync. That method shares
 * _loggedInAgentSipUri and _previousPresence across calls. Remote presence messages are routed to
 * the reason code manager or the agent manager.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Core;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.EventArgs;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using SnapperClientType = Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum.ClientType;
using SfbPresence = Solsaren.Jalvatra.Snapper.Enum.SfbPresence;
using Solsaren.Jalvatra.Snapper.Resources.Properties;

namespace Solsaren.Jalvatra.Snapper.Service
{
    public class AgentService
    {
        private static readonly Logger _log = new Logger(nameof(AgentService));

        /// <summary>
        /// OnAgentAdded and OnAgentRemoved run these callbacks in registration order, before their
        /// own handling; nothing here removes entries.
        /// </summary>
        private readonly List<Action<AgentEventArgs>> _actionsAdd;
        private readonly List<Action<AgentEventArgs>> _actionsRemoved;
        private readonly IClient _client;
        private readonly Client.Core.Core _core;
        private readonly IIdentityService _identityService;

        /// <summary>
        /// Set only by ConfigureUcc; while it is null, presence pushes and own-state queries do
        /// nothing.
        /// </summary>
        private IUccManager? _uccManager;
        /// <summary>
        /// Address the last presence was sent for. It is kept past a logoff so a shutdown push can
        /// still reach it, and is then cleared to empty.
        /// </summary>
        private string _loggedInAgentSipUri;
        /// <summary>
        /// Last availability sent, used to skip duplicate pushes; resetting it to Offline lets the
        /// next non-Offline value through.
        /// </summary>
        private SfbPresence _previousPresence;

        /// <summary>
        /// Mirrors the IsUpdateAgentPresence setting of the manager's configuration group; it is
        /// false when no group matches.
        /// </summary>
        private bool _isUpdateAgentPresence;
        private ConfigurableGroup? _uccConfig;

        public AgentService(IClient client, Client.Core.Core core)
        {
            _log.Debug(".ctor");

            _client = client;
            _core = core;
            _identityService = Ioc.Default.GetRequiredService<IIdentityService>();

            _actionsAdd = new List<Action<AgentEventArgs>>();
            _actionsRemoved = new List<Action<AgentEventArgs>>();

            // Reaching ActiveReady re-attaches the contact change handler, which covers a login
            // that completes after ConfigureUcc.
            _client.StateChanged += OnStateChanged;

            _core.AgentManager.AgentAdded += OnAgentAdded;
            _core.AgentManager.AgentRemoved += OnAgentRemoved;

            // The registration is weak, so the messenger does not keep this service alive.
            WeakReferenceMessenger.Default.Register<object, RemotePresenceUpdateMessage>(this, OnRemotePresenceUpdateMessage);

            _loggedInAgentSipUri = string.Empty;
            _previousPresence = SfbPresence.Offline;
        }

        public event EventHandler<AgentCountUpdatedEventArgs>? AgentCountUpdated;

        /// <summary>
        /// The null-conditional covers only this read; AgentSipAddress and AgentDisplayName below
        /// fall back to empty when not logged on.
        /// </summary>
        private bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

        private string AgentSipAddress
        {
            get
            {
                if (!IsLoggedOn)
                {
                    return string.Empty;
                }

                return _identityService.AgentSipUri;
            }
        }

        private string AgentDisplayName
        {
            get
            {
                if (!IsLoggedOn)
                {
                    return string.Empty;
                }

                return _identityService.AgentDisplayName;
            }
        }

        /// <summary>
        /// This is async void, so the caller cannot await the first push, and exceptions outside
        /// the push's own catch do not reach it.
        /// </summary>
        public async void ConfigureUcc(IUccManager uccManager)
        {
            _uccManager = uccManager;

            SetConfiguration();

            if (IsLoggedOn && _identityService.ClientType == SnapperClientType.Soft)
            {
                // Removing before adding keeps exactly one subscription when both ConfigureUcc and
                // OnStateChanged attach the handler.
                _identityService.Self.Me.ContactInformationChanged -= OnContactInformationChanged;
                _identityService.Self.Me.ContactInformationChanged += OnContactInformationChanged;
            }

            // The contact centre just chosen gets the current presence, whatever went to another.
            _previousPresence = SfbPresence.Offline;
            await UpdateAgentPresenceAsync();
        }

        public void RegisterAgentAdded(Action<AgentEventArgs>? action)
        {
            _actionsAdd.Add(action!);
        }

        public void RegisterAgentRemoved(Action<AgentEventArgs>? action)
        {
            _actionsRemoved.Add(action!);
        }

        /// <summary>
        /// Counts across all agents in the agent manager that have at least one skill; uccName only
        /// decides between that count and 0 when no manager of that name exists, ignoring case. An
        /// empty filter counts every skilled agent, "busy" matches busy, inacall, inameeting or
        /// donotdisturb, and any other filter must equal the state text ignoring case. Example:
        /// filter "Busy" with two skilled agents whose state text is InACall and Available returns
        /// 1.
        /// </summary>
        public int GetAgentCount(string uccName, string filter = "", bool showAgentUccPresence = true)
        {
            var uccManager = _core.UccManagers.FirstOrDefault(x => x.Name.Equals(uccName, StringComparison.OrdinalIgnoreCase));
            if (uccManager != null)
            {
                if (!string.IsNullOrEmpty(filter))
                {
                    if (filter.Equals("busy", StringComparison.OrdinalIgnoreCase))
                    {
                        // When false, the Cs presence state is compared instead of the agent's own
                        // presence state.
                        if (!showAgentUccPresence)
                        {
                            return _core.AgentManager.Agents.Count(a =>
                                a.Skills.Any() && (a.CsPresenceState.ToString().Equals("busy", StringComparison.OrdinalIgnoreCase) ||
                                                   a.CsPresenceState.ToString().Equals("inacall", StringComparison.OrdinalIgnoreCase) ||
                                                   a.CsPresenceState.ToString().Equals("inameeting", StringComparison.OrdinalIgnoreCase) ||
                                                   a.CsPresenceState.ToString().Equals("donotdisturb", StringComparison.OrdinalIgnoreCase)));
                        }

                        return _core.AgentManager.Agents.Count(a =>
                            a.Skills.Any() && (a.PresenceState.ToString().Equals("busy", StringComparison.OrdinalIgnoreCase) ||
                                               a.PresenceState.ToString().Equals("inacall", StringComparison.OrdinalIgnoreCase) ||
                                               a.PresenceState.ToString().Equals("inameeting", StringComparison.OrdinalIgnoreCase) ||
                                               a.PresenceState.ToString().Equals("donotdisturb", StringComparison.OrdinalIgnoreCase)));
                    }

                    if (!showAgentUccPresence)
                    {
                        return _core.AgentManager.Agents.Count(a =>
                            a.Skills.Any() && a.CsPresenceState.ToString().Equals(filter, StringComparison.OrdinalIgnoreCase));
                    }

                    return _core.AgentManager.Agents.Count(a =>
                        a.Skills.Any() && a.PresenceState.ToString().Equals(filter, StringComparison.OrdinalIgnoreCase));
                }

                return _core.AgentManager.Agents.Count(a => a.Skills.Any());
            }

            return 0;
        }

        /// <summary>
        /// The guard reduces to this: a manager is set, and either the setting is on or shutdown is
        /// requested, so a shutdown push goes out even with the setting off. A Soft client that is
        /// logged on and not shutting down sends its real availability and capabilities; the other
        /// paths send the default object below to the stored address. Any failure, including the
        /// casts of the contact properties, becomes a header error notification instead of an
        /// exception.
        /// </summary>
        public async Task UpdateAgentPresenceAsync(bool shutdown = false)
        {
            if (_uccManager is not null && (_isUpdateAgentPresence || (!_isUpdateAgentPresence && shutdown) || (_identityService.ClientType != SnapperClientType.Soft && shutdown)))
            {
                try
                {
                    // Default sent on shutdown, after logoff or from non-Soft clients: empty name
                    // and token, no media, and the fixed presence value.
                    AgentPresence agentPresence = new AgentPresence
                    {
                        AudioEnabled = false,
                        DisplayName = string.Empty,
                        Presence = 18000L,
                        TextEnabled = false,
                        VideoEnabled = false,
                        ActivityToken = string.Empty
                    };

                    if (IsLoggedOn && _identityService.ClientType == SnapperClientType.Soft && !shutdown)
                    {
                        _loggedInAgentSipUri = AgentSipAddress;
                        agentPresence.DisplayName = AgentDisplayName;

                        // The property comes back boxed, so it is unboxed as int and then read as
                        // SfbPresence.
                        SfbPresence presence = (SfbPresence)(int)await _identityService.Self.Me.GetContactPropertyAsync(ContactPropertyType.AvailabilityId);

                        // If the availability matches the last push, nothing is sent and the
                        // stored state stays as it is.
                        if (_previousPresence == presence)
                        {
                            return;
                        }

                        // The activity token of the matching agent record is passed on; an agent
                        // not in the list keeps the empty token.
                        var agent = _core.AgentManager.Agents.FirstOrDefault(x => x.SipAddress.Equals(_loggedInAgentSipUri, StringComparison.OrdinalIgnoreCase));
                        if (agent != null)
                        {
                            agentPresence.ActivityToken = !string.IsNullOrEmpty(agent.ActivityToken) ? agent.ActivityToken : string.Empty;
                        }

                        _previousPresence = presence;
                        agentPresence.Presence = (long)presence;

                        // Each capability of type Audio, Im or Video turns on its flag; other
                        // types are ignored.
                        foreach (IPresenceCapability presenceCapability in (List<object>)await _identityService.Self.Me.GetContactPropertyAsync(ContactPropertyType.PresenceCapabilities))
                        {
                            switch (presenceCapability.Type)
                            {
                                case PresenceCapabilityType.Audio:
                                    agentPresence.AudioEnabled = true;
                                    break;

                                case PresenceCapabilityType.Im:
                                    agentPresence.TextEnabled = true;
                                    break;

                                case PresenceCapabilityType.Video:
                                    agentPresence.VideoEnabled = true;
                                    break;
                            }
                        }
                    }
                    else if (IsLoggedOn && _identityService.ClientType != SnapperClientType.Soft && shutdown)
                    {
                        _loggedInAgentSipUri = AgentSipAddress;
                    }

                    // The address is empty if no one ever logged on or after an earlier clear, and
                    // then nothing is sent.
                    if (!string.IsNullOrEmpty(_loggedInAgentSipUri))
                    {
                        await _uccManager.UpdateAgentPresenceAsync(_loggedInAgentSipUri, agentPresence);
                        // After a logoff or shutdown push, the address and last presence are
                        // cleared, so the next login's first availability is not skipped as a
                        // duplicate of the old one.
                        if (!IsLoggedOn || shutdown)
                        {
                            _loggedInAgentSipUri = string.Empty;
                            _previousPresence = SfbPresence.Offline;
                        }
                    }
                }
                catch
                {
                    WeakReferenceMessenger.Default.Send(new HeaderNotificationMessage(NotificationType.Error, Resources.Properties.Resources.AgentService_CannotSendAgentPresence, ChangeActionType.None));
                }
            }
        }

        /// <summary>
        /// Moves the commit subscription from the previous group to the first group with any value
        /// equal to the current manager's name, ignoring case, and reads the flag from that group.
        /// Without a manager or a match the flag becomes false; an exception is only logged and
        /// leaves the flag unchanged.
        /// </summary>
        private void SetConfiguration()
        {
            try
            {
                if (_uccConfig is not null)
                {
                    _uccConfig.CommitUpdateEvent -= OnUccCommitUpdateEvent;
                    _uccConfig = null!;
                }

                var configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();

                _uccConfig = _uccManager is null ? null! : configurationService.UccConfigModule?.ConfigurableItems.OfType<ConfigurableGroup>().FirstOrDefault(x => x.ConfigurableItems.OfType<ConfigurableValue>().Any(y => y.Value.Equals(_uccManager.Name, StringComparison.OrdinalIgnoreCase)));
                if (_uccConfig is not null)
                {
                    _uccConfig.CommitUpdateEvent += OnUccCommitUpdateEvent;
                    _isUpdateAgentPresence = _uccConfig.GetBool("IsUpdateAgentPresence");
                }
                else
                {
                    _isUpdateAgentPresence = false;
                }
            }
            catch (System.Exception ex)
            {
                _log.Error("SetConfiguration error", ex);
            }
        }

        /// <summary>
        /// When not logged on, the event is dropped entirely, including the registered callbacks.
        /// Each added agent gets a handler that raises AgentCountUpdated for this contact centre
        /// whenever its information changes, so counts follow later presence moves.
        /// </summary>
        private async void OnAgentAdded(object? sender, AgentEventArgs args)
        {
            _log.Debug("OnAgentAdded " + args.UccName);

            if (!IsLoggedOn)
            {
                return;
            }

            foreach (var action in _actionsAdd)
            {
                action(args);
            }

            foreach (IAgent agent in args.Agents)
            {
                agent.AgentInformationChanged += (_, _) => OnAgentCountUpdated(args.UccName);
            }

            OnAgentCountUpdated(args.UccName);

            await OnAgentUccChanged(args);
        }

        /// <summary>
        /// Unlike additions, this runs without a login check, and it raises the count update after
        /// the state query rather than before it.
        /// </summary>
        private async void OnAgentRemoved(object? sender, AgentEventArgs args)
        {
            _log.Debug("OnAgentRemoved " + args.UccName);

            foreach (var action in _actionsRemoved)
            {
                action(args);
            }

            await OnAgentUccChanged(args);
            OnAgentCountUpdated(args.UccName);
        }

        /// <summary>
        /// Acts only when the changed agents include this session's own address, and then asks the
        /// manager named in the event to refresh that address's state. Example: the configured
        /// manager is A and the event comes from B with the own address, so B is queried; if B is
        /// not in the core's list, nothing happens.
        /// </summary>
        private async Task OnAgentUccChanged(AgentEventArgs args)
        {
            _log.Debug("OnAgentUccChanged " + args.UccName);

            if (_uccManager is null || !IsLoggedOn || !args.Agents.Any(a => a.SipAddress.Equals(AgentSipAddress, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            IUccManager uccManager = _uccManager;
            if (!args.UccName.Equals(_uccManager.Name, StringComparison.OrdinalIgnoreCase))
            {
                uccManager = _core.UccManagers.FirstOrDefault(u => u.Name.Equals(args.UccName, StringComparison.OrdinalIgnoreCase))!;
                if (uccManager == null)
                {
                    return;
                }
            }

            try
            {
                await uccManager.AgentStateAsync(AgentSipAddress);
            }
            catch (System.NullReferenceException)
            {
            }
            catch (System.Exception ex)
            {
                _log.Error("OnAgentUccChanged AgentStateAsync " + AgentSipAddress + " error", ex);
            }
        }

        private void OnAgentCountUpdated(string uccName)
        {
            this.AgentCountUpdated?.Invoke(this, new AgentCountUpdatedEventArgs(uccName));
        }

        /// <summary>
        /// State 3 is forwarded as 0, and other values pass unchanged. The IsReasonCode flag
        /// chooses between setting a reason code and setting remote presence for the agent URI; a
        /// failure of either shows an error notification naming that URI.
        /// </summary>
        private async void OnRemotePresenceUpdateMessage(object recipient, RemotePresenceUpdateMessage message)
        {
            try
            {
                var presenceState = message.PresenceState;

                if (presenceState == 3)
                {
                    presenceState = 0;
                }

                if (message.IsReasonCode)
                {
                    await _core.ReasonCodeManager.SetAgentReasonCodeAsync(message.AgentUri, presenceState);
                }
                else
                {
                    await _core.AgentManager.SetRemotePresenceAsync(message.AgentUri, presenceState);
                }
            }
            catch
            {
                WeakReferenceMessenger.Default.Send(new HeaderNotificationMessage(NotificationType.Error, Resources.Properties.Resources.RemotePresenceUpdater_Error + ": " + message.AgentUri, ChangeActionType.None));
            }
        }

        private async void OnContactInformationChanged(object? sender, ContactPropertiesChangedEvengArgs args)
        {
            // Only availability changes trigger a push; other contact property changes are
            // ignored.
            if (args.ChangedContactProperties.Contains(ContactPropertyType.AvailabilityId))
            {
                await this.UpdateAgentPresenceAsync();
            }
        }

        private void OnStateChanged(object? sender, StateChangedEventArgs args)
        {
            // Only logged-on Soft clients attach the handler; other states leave the subscription
            // as it is.
            if (args.NewState == State.ActiveReady
                && this.IsLoggedOn && _identityService.ClientType == SnapperClientType.Soft)
            {
                _identityService.Self.Me.ContactInformationChanged -= OnContactInformationChanged;
                _identityService.Self.Me.ContactInformationChanged += OnContactInformationChanged;
            }
        }

        /// <summary>
        /// Reacts only to a Modify of IsUpdateAgentPresence within the commit. When the value
        /// flips, turning it off calls the push with shutdown true, which sends the default
        /// presence once and clears the stored address; turning it on pushes the current
        /// availability.
        /// </summary>
        private async void OnUccCommitUpdateEvent(object? sender, CommitUpdateEventArgs args)
        {
            if (args.CommitUpdates is null || !args.CommitUpdates.Any())
            {
                return;
            }

            var commitUpdate = args.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Modify && u.ConfigurableItem.Name.Equals("IsUpdateAgentPresence", StringComparison.OrdinalIgnoreCase));
            if (commitUpdate is null)
            {
                return;
            }

            // The value is stored as text and parsed with bool.Parse, which accepts "true" or
            // "false" in any letter case.
            var isUpdateAgentPresence = bool.Parse((commitUpdate.ConfigurableItem as ConfigurableValue)!.Value);
            if (_isUpdateAgentPresence != isUpdateAgentPresence)
            {
                _isUpdateAgentPresence = isUpdateAgentPresence;
                await this.UpdateAgentPresenceAsync(!_isUpdateAgentPresence);
            }
        }
    }
}
