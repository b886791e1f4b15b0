/*
 * Keeps a bindable, sorted list of agent view models for the current UCC manager, along with a
 * list of reason codes and a set of filter options that drive the list's collection view. Agents
 * enter through ConfigureUccAsync, OnAgentAdded and hub reconnects, which all go through
 * LoadAgents. They leave through UnloadAgents. Each loaded agent is subscribed to information
 * changes and registered for a one-second dispatcher tick. Every change to agents, skills or
 * filter settings ends in UpdateTabFilters, which refreshes own skills, pushes skill settings into
 * each option, recounts the options and reapplies the selected filter. Writes to both collections
 * take _collectionLock, which is also registered for binding synchronization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Components;
using Solsaren.Jalvatra.Client.GUI.Models;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Converter;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.ViewModel.Converter;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class AgentOverviewViewModel : ObservableRecipient
    {        
        /// <summary>
        /// One view model per agent, matched by Equals on the wrapped inner agent. LoadAgents skips
        /// agents that are already present, so each agent appears at most once.
        /// </summary>
        public ObservableCollection<AgentViewModel> AgentCollection { get; }

        /// <summary>
        /// Default view of AgentCollection, sorted ascending by DisplayName; SetSelectedOption
        /// replaces its Filter.
        /// </summary>
        public ICollectionView AgentsViewSource {
            get => _agentsViewSource;
            set {
                _agentsViewSource = value;
                OnPropertyChanged(nameof(AgentsViewSource));
            }
        }

        /// <summary>
        /// Five options in this order: all, available, busy, away, offline. SetupFilters assigns it
        /// during construction.
        /// </summary>
        public List<AgentOptionViewModel> OptionList { get; private set; }

        /// <summary>
        /// Six options built from OptionList in SetupFilters: all, available, in call, busy only,
        /// away, offline.
        /// </summary>
        public List<AgentOptionViewModel> AdvOptionList { get; set; }

        /// <summary>
        /// Setting this applies the option's filter to AgentsViewSource right away. A null option,
        /// or one without a Filter, keeps the current filter and only refreshes the view.
        /// </summary>
        public AgentOptionViewModel SelectedOption {
            get => _selectedOption;
            set {
                _selectedOption = value;
                OnPropertyChanged(nameof(SelectedOption));
                SetSelectedOption(_selectedOption);
            }
        }

        /// <summary>
        /// Rebuilt on every get as "{title} ({label})". The label is chosen by
        /// _showAgentUccPresence, which is read at the moment of the call.
        /// </summary>
        public string ViewTitle
        {
            get
            {
                var result = Resources.Properties.Resources.ResourceManager.GetString("Agents_Title", Thread.CurrentThread.CurrentUICulture);

                if (_showAgentUccPresence)
                {
                    result = $"{result} ({Resources.Properties.Resources.ResourceManager.GetString("Presence_Ucc", Thread.CurrentThread.CurrentUICulture)})";
                }
                else
                {
                    result = $"{result} ({Resources.Properties.Resources.ResourceManager.GetString("Presence_Client", Thread.CurrentThread.CurrentUICulture)})";
                }

                return result;
            }
        }

        public ObservableCollection<ReasonCode> ReasonCodes { get; }

        /// <summary>
        /// Set from the UCC configuration group in SetConfiguration and OnUccCommitUpdateEvent.
        /// When it is true, OnAgentOverviewLoaded fetches reason codes again.
        /// </summary>
        public bool IsRemotePresence {
            get => _isRemotePresence;
            set {
                _isRemotePresence = value;
                OnPropertyChanged(nameof(IsRemotePresence));
            }
        }

        /// <summary>
        /// Raises change notification only when the value actually differs. CheckIsSupervisor
        /// recomputes it, and it decides whether the last-presence-change timer may run.
        /// </summary>
        public bool IsSupervisor
        {
            get => _isSupervisor;
            set
            {
                if (_isSupervisor != value)
                {
                    _isSupervisor = value;
                    OnPropertyChanged(nameof(IsSupervisor));
                }
            }
        }
        /// <summary>
        /// False whenever the identity service is missing or reports not logged on.
        /// </summary>
        private bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;
        /// <summary>
        /// Empty while logged off. UpdateOwnSkillFilter compares agent SIP URIs against this value,
        /// so a logged-off user normally matches no agent.
        /// </summary>
        private string AgentSipUri
        {
            get
            {
                if (!IsLoggedOn)
                    return string.Empty;

                return _identityService.AgentSipUri;
            }
        }

        /// <summary>
        /// Resolves every service from Ioc.Default and needs Application.Current for the timer's
        /// dispatcher. AgentSkillFilter and AgentOwnSkillFilter must exist and parse as int and
        /// bool, otherwise construction throws.
        /// </summary>
        public AgentOverviewViewModel()
        {
            _log.Debug("ctor", null, ".ctor");

            _agentManager = Ioc.Default.GetRequiredService<IAgentManager>();
            _identityService = Ioc.Default.GetRequiredService<IIdentityService>();

            _reasonCodeManager = Ioc.Default.GetRequiredService<IReasonCodeManager>();
            // These subscriptions keep reason codes in step with the reason code manager for the
            // whole life of this instance.
            _reasonCodeManager.UccReasonCodesAdded += OnReasonCodesAdded;
            _reasonCodeManager.UccReasonCodesRemoved += OnReasonCodesRemoved;

            var generalConfigModule = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
            // General configuration changes committed later are applied by OnCommitUpdateEvent.
            generalConfigModule.CommitUpdateEvent += OnCommitUpdateEvent;

            _agentOrderDirection = generalConfigModule.Value("AgentOrderDirection")?.Value;
            _agentSkillFilter = int.Parse(generalConfigModule.Value("AgentSkillFilter").Value);
            _agentOwnSkillFilter = bool.Parse(generalConfigModule.Value("AgentOwnSkillFilter").Value);
            _agentOwnSkills = new Dictionary<string, int>();

            // A missing value counts as false. A value that is present but not a boolean makes
            // bool.Parse throw.
            _showAgentUccPresence = generalConfigModule.Value("ShowAgentUccPresence")?.Value != null &&
                bool.Parse(generalConfigModule.Value("ShowAgentUccPresence").Value);

            // If the value is missing or unparseable, TryParse leaves the enum's default value in
            // the field.
            System.Enum.TryParse(generalConfigModule.Value("ShowAgentLastPresenceChangeTimer")?.Value, out _showAgentLastPresenceChangeTimer);

            AgentCollection = new ObservableCollection<AgentViewModel>();
            // This allows the collection to be changed from non-UI threads while bound; writers take
            // the same lock.
            BindingOperations.EnableCollectionSynchronization(AgentCollection, _collectionLock);

            _reasonCodeTimerActions = new List<Action<DateTime>>();
            // Runs on the UI dispatcher at background priority and ticks once a second.
            // UpdateShowAgentLastPresenceChangeTimerType starts and stops it; each tick calls
            // every registered agent action.
            _reasonCodeTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher)
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _reasonCodeTimer.Tick += OnReasonCodeTimerTick;

            // Seeded with the built-in entries before any UCC reason codes are merged in by
            // LoadReasonCodes.
            ReasonCodes = new ObservableCollection<ReasonCode>();
            BindingOperations.EnableCollectionSynchronization(ReasonCodes, _collectionLock);
            AddReasonCodesToList();

            // The sort description makes the bound list order by display name, whatever the
            // insertion order.
            AgentsViewSource = CollectionViewSource.GetDefaultView(AgentCollection);
            AgentsViewSource.SortDescriptions.Add(new SortDescription(nameof(AgentViewModel.DisplayName), ListSortDirection.Ascending));

            // Must run before anything touches SelectedOption or UpdateTabFilters, because the
            // option fields stay null until it does.
            SetupFilters();
        }

        /// <summary>
        /// Events for a different UCC name (compared case-insensitively), or arriving before any
        /// UCC is configured, are ignored. LoadAgents logs its own errors.
        /// </summary>
        public async void OnAgentAdded(AgentEventArgs args)
        {
            _log.Debug("OnAgentAdded " + args.UccName, null, nameof(OnAgentAdded));

            if (_uccManager != null && _uccManager.Name.Equals(args.UccName, StringComparison.OrdinalIgnoreCase))
            {
                await LoadAgents(args.Agents);
            }
        }

        /// <summary>
        /// Uses the same UCC-name check as OnAgentAdded before removing the listed agents.
        /// </summary>
        public async void OnAgentRemoved(AgentEventArgs args)
        {
            _log.Debug("OnAgentRemoved " + args.UccName, null, nameof(OnAgentRemoved));

            if (_uccManager != null && _uccManager.Name.Equals(args.UccName, StringComparison.OrdinalIgnoreCase))
            {
                await UnloadAgents(args.Agents);
            }
        }

        /// <summary>
        /// Switching UCC first tears down the previous one: it unsubscribes agents, deregisters
        /// their tick actions, clears the list, resets ReasonCodes to the built-in entries and
        /// drops the hub timeout handler. Passing null leaves the view empty and unconfigured.
        /// Exceptions are logged, never rethrown, because this is async void.
        /// </summary>
        public async void ConfigureUccAsync(IUccManager uccManager)
        {
            try
            {
                if (_uccManager != null)
                {
                    // Iterates over a snapshot so the collection can be cleared afterwards without
                    // disturbing the loop.
                    foreach (var agentVm in AgentCollection.ToList())
                    {
                        agentVm.Agent.InnerObject.AgentInformationChanged -= OnAgentInformationChanged;
                        DeRegisterOnReasonCodeTimerTick(agentVm.ReasonCodeTimerTick);
                    }

                    lock (_collectionLock)
                    {
                        AgentCollection.Clear();
                    }

                    // The reset path recounts the now-empty options and only refreshes the view,
                    // without reapplying the selected filter.
                    UpdateTabInformation(true);

                    // Makes the next non-reset UpdateTabInformation reapply the filter even when
                    // "all" is selected.
                    _uccChanged = true;

                    _uccManager.HubConnectionTimedOutEvent -= OnHubConnectionTimedOut;

                    lock (_collectionLock)
                    {
                        ReasonCodes.Clear();
                        AddReasonCodesToList();
                    }
                }

                _uccManager = uccManager;

                if (_uccManager == null)
                {
                    return;
                }

                // SetConfiguration reads _uccManager.Name, so it has to run after the assignment
                // above.
                SetConfiguration();

                // Loads the agent manager's current agents. This also recomputes the supervisor
                // role and the filters.
                await LoadAgents(_agentManager.Agents);

                UpdateShowAgentLastPresenceChangeTimerType();

                _uccManager.HubConnectionTimedOutEvent += OnHubConnectionTimedOut;

                // Fetched last, after the timeout handler is attached, so a disconnect during the
                // fetch still removes codes.
                await GetReasonCodes();

            }
            catch (Exception exception)
            {
                _log.Error("ConfigureUccAsync error", exception, nameof(ConfigureUccAsync));
            }
        }

        /// <summary>
        /// Any agent state change recomputes the supervisor role, the timer mode and every filter
        /// count.
        /// </summary>
        public async void OnAgentStateChanged(string uccName, AgentStateEventArgs args)
        {
            CheckIsSupervisor();
            UpdateShowAgentLastPresenceChangeTimerType();
            await UpdateTabFilters();
        }

        /// <summary>
        /// Available is always added. Busy and Away are added only for the Agent client type. The
        /// third argument is 3, 2 and 1 in turn. ConfigureUccAsync calls this under _collectionLock
        /// right after clearing.
        /// </summary>
        public void AddReasonCodesToList()
        {
            ReasonCodes.Add(new ReasonCode(ResourceService.GetResource("LyncAvailable", System.Globalization.CultureInfo.CurrentUICulture), Status.Available, 3));

            if (_identityService.ClientType != ClientType.Agent)
                return;

            ReasonCodes.Add(new ReasonCode(ResourceService.GetResource("LyncBusy", System.Globalization.CultureInfo.CurrentUICulture), Status.Busy, 2));
            ReasonCodes.Add(new ReasonCode(ResourceService.GetResource("LyncAway", System.Globalization.CultureInfo.CurrentUICulture), Status.Away, 1));
        }

        /// <summary>
        /// Runs when the view loads, and fetches reason codes again only in remote presence mode.
        /// </summary>
        internal async void OnAgentOverviewLoaded(object sender, RoutedEventArgs args)
        {
            if (IsRemotePresence)
            {
                await GetReasonCodes();
            }
        }

        /// <summary>
        /// Finds the configuration group for the current UCC. It first looks for a top-level group
        /// whose direct values include the UCC name. Failing that, it looks inside each top-level
        /// group's "Discovered" subgroup for a child group holding that name. For example, with
        /// name "u1", group A holding value "u1" wins; otherwise group B › Discovered › group C
        /// holding "u1" is used.
        /// </summary>
        private void SetConfiguration()
        {
            try
            {
                if (_uccConfig != null)
                {
                    // Unsubscribes from the previous group so an earlier UCC's commits no longer
                    // reach this instance.
                    _uccConfig.CommitUpdateEvent -= OnUccCommitUpdateEvent;
                    _uccConfig = null;
                }

                var configService = Ioc.Default.GetRequiredService<IConfigurationService>();
                _uccConfig = configService.UccConfigModule?.ConfigurableItems.OfType<ConfigurableGroup>().FirstOrDefault(x => x.ConfigurableItems.OfType<ConfigurableValue>().Any(y => y.Value.Equals(_uccManager.Name, StringComparison.OrdinalIgnoreCase)));
                if (_uccConfig == null)
                {
                    var discoveredGroups = configService.UccConfigModule?.ConfigurableItems.OfType<ConfigurableGroup>().Select(x => x.ConfigurableItems.OfType<ConfigurableGroup>().FirstOrDefault(y => y.Name.Equals("Discovered", StringComparison.OrdinalIgnoreCase))).Where(x => x != null).ToList();
                    _uccConfig = discoveredGroups.FirstOrDefault(x => x.ConfigurableItems.OfType<ConfigurableGroup>().Any(z => z.ConfigurableItems.OfType<ConfigurableValue>().Any(a => a.Value.Equals(_uccManager.Name, StringComparison.OrdinalIgnoreCase))));
                    if (_uccConfig != null)
                    {
                        // Narrows from the Discovered group down to the child group that holds the
                        // UCC name. Only that child's commits are then watched.
                        _uccConfig = _uccConfig.ConfigurableItems.OfType<ConfigurableGroup>().FirstOrDefault(x => x.ConfigurableItems.OfType<ConfigurableValue>().Any(y => y.Value.Equals(_uccManager.Name, StringComparison.OrdinalIgnoreCase)));
                        _uccConfig.CommitUpdateEvent += OnUccCommitUpdateEvent;
                    }
                }

                // Defaults to false when no group is found. On an exception the log entry is
                // written and IsRemotePresence keeps its previous value.
                IsRemotePresence = _uccConfig != null && _uccConfig.GetBool(nameof(IsRemotePresence));
            }
            catch (Exception exception)
            {
                _log.Error("SetConfiguration error", exception, nameof(SetConfiguration));
            }
        }

        /// <summary>
        /// Checks the supervisor role first, so the timer decision made at the end uses the current
        /// role. Agents already in the list are logged and skipped, which avoids a second event
        /// subscription. Each new agent is wrapped in AgentBase and registered for timer ticks.
        /// </summary>
        private async Task LoadAgents(IEnumerable<IAgent> agents)
        {
            try
            {
                CheckIsSupervisor();

                foreach (var agent in agents)
                {
                    var agentVm = AgentCollection.FirstOrDefault(vm => vm.Agent.InnerObject.Equals(agent));
                    if (agentVm != null)
                    {
                        _log.Info("LoadAgents agent already in collection: " + agent.SipAddress, null, nameof(LoadAgents));
                        continue;
                    }

                    agent.AgentInformationChanged += OnAgentInformationChanged;
                    agentVm = new AgentViewModel(new AgentBase(agent), _identityService.ClientType, _showAgentUccPresence, _uccManager);
                    RegisterOnReasonCodeTimerTick(agentVm.ReasonCodeTimerTick);
                    lock (_collectionLock)
                    {
                        // Added under the lock shared with binding, so the view never reads a
                        // half-updated collection.
                        AgentCollection.Add(agentVm);
                    }
                }

                UpdateShowAgentLastPresenceChangeTimerType();

                await UpdateTabFilters();
            }
            catch (Exception exception)
            {
                _log.Error("LoadAgents error", exception, nameof(LoadAgents));
            }
        }

        /// <summary>
        /// Unsubscribes before the lookup, so the handler is detached even for agents missing from
        /// the list. Only agents that are found get their tick action deregistered and are removed.
        /// Filters are recomputed once at the end.
        /// </summary>
        private async Task UnloadAgents(IEnumerable<IAgent> agents)
        {
            try
            {
                foreach (var agent in agents)
                {
                    agent.AgentInformationChanged -= OnAgentInformationChanged;

                    var agentVm = AgentCollection.FirstOrDefault(vm => vm.Agent.InnerObject.Equals(agent));
                    if (agentVm == null)
                    {
                        _log.Info("UnloadAgents agent not in collection: " + agent.SipAddress, null, nameof(UnloadAgents));
                        continue;
                    }

                    DeRegisterOnReasonCodeTimerTick(agentVm.ReasonCodeTimerTick);
                    lock (_collectionLock)
                    {
                        AgentCollection.Remove(agentVm);
                    }
                }

                await UpdateTabFilters();
            }
            catch (Exception exception)
            {
                _log.Error("UnloadAgents error", exception, nameof(UnloadAgents));
            }
        }

        /// <summary>
        /// Does nothing without a UCC manager. Otherwise it waits for the manager's fetch and then
        /// merges its full UCC reason code list.
        /// </summary>
        private async Task GetReasonCodes()
        {
            try
            {
                if (_uccManager != null)
                {
                    await _reasonCodeManager.GetReasonCodesAsync();

                    LoadReasonCodes(_reasonCodeManager.UCCReasonCodes);
                }
            }
            catch (Exception exception)
            {
                _log.Error("GetReasonCodes error", exception, nameof(GetReasonCodes));
            }
        }

        /// <summary>
        /// Adds each code whose name does not already match an existing title, ignoring case. That
        /// includes the built-in entries and codes added earlier in the same call. For example,
        /// incoming names "Lunch", "LUNCH" produce one entry. Failures are logged and stop the
        /// remaining adds.
        /// </summary>
        private void LoadReasonCodes(IEnumerable<IReasonCode> reasonCodes)
        {
            try
            {
                foreach (var addReasonCode in reasonCodes)
                {
                    if (ReasonCodes.Any(r => r.Title.Equals(addReasonCode.Name, StringComparison.OrdinalIgnoreCase)))
                        continue;

                    lock (_collectionLock)
                    {
                        ReasonCodes.Add(new ReasonCode(addReasonCode.Name, StatusConverter.GetStatus(addReasonCode.AvailabilityValue), addReasonCode.Code));
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error("LoadReasonCodes error", exception, nameof(LoadReasonCodes));
            }
        }

        /// <summary>
        /// Removes the first entry whose title matches each name, ignoring case, so a built-in
        /// entry with the same title can also be removed. Unknown names are ignored.
        /// </summary>
        private void RemoveReasonCodes(IEnumerable<IReasonCode> reasoncodes)
        {
            try
            {
                foreach (var removeReasonCode in reasoncodes)
                {
                    var reasonCode = ReasonCodes.FirstOrDefault(r => r.Title.Equals(removeReasonCode.Name, StringComparison.OrdinalIgnoreCase));
                    if (reasonCode != null)
                    {
                        lock (_collectionLock)
                        {
                            ReasonCodes.Remove(reasonCode);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error("RemoveReasonCodes error", exception, nameof(RemoveReasonCodes));
            }
        }

        /// <summary>
        /// The sender is treated as the agent that changed. Agents not in the list are ignored.
        /// Each property listed in the event updates only the matching part of the wrapped view
        /// model.
        /// </summary>
        private async void OnAgentInformationChanged(object sender, AgentPropertyEventArgs args)
        {
            var agent = (IAgent)sender;
            var agentVm = AgentCollection.FirstOrDefault(vm => vm.Agent.InnerObject.Equals(agent));
            if (agentVm == null)
                return;

            if (args.AgentProperties.Contains(AgentProperty.Skills))
            {
                agentVm.Agent.Skills = agent.Skills;
            }

            var presenceProperty = AgentProperty.PresenceState;
            if (_showAgentUccPresence) presenceProperty = AgentProperty.PresenceState;

            if (args.AgentProperties.Contains(presenceProperty) ||
                args.AgentProperties.Contains(AgentProperty.ActivityToken) ||
                args.AgentProperties.Contains(AgentProperty.SystemActivityToken) ||
                args.AgentProperties.Contains(AgentProperty.ReasonCode))
            {
                // The reason code is recomputed whenever presence, either activity token or the
                // reason code itself changes.
                agentVm.ReasonCode = ReasonCodeConverter.GetReasonCode(agent, _showAgentUccPresence);
            }

            if (args.AgentProperties.Contains(AgentProperty.LastPresenceChange))
            {
                agentVm.LastStateChange = agent.LastPresenceChange;
            }

            // Runs after the presence-change check, so when both properties arrive together the
            // reason-code change time wins.
            if (args.AgentProperties.Contains(AgentProperty.LastReasonCodeChange))
            {
                agentVm.LastStateChange = agent.LastReasonCodeChange;
            }

            // The discharge checks run last and override both timestamps above with the current
            // time.
            if (args.AgentProperties.Contains(AgentProperty.ActivityToken))
            {
                // Went to DIS state with identifier in ActivityToken ...
                if (!string.IsNullOrWhiteSpace(agent.ActivityToken) && agent.ActivityToken.ToLower().Contains("discharg"))
                {
                    agentVm.LastStateChange = DateTime.Now;
                }

                // Was in DIS state with identifier in ActivityToken, and now does not have identifier and ActivityToken
                if (!string.IsNullOrWhiteSpace(agentVm.Agent.ActivityToken) && agentVm.Agent.ActivityToken.ToLower().Contains("discharg") &&
                    string.IsNullOrWhiteSpace(agent.ActivityToken))
                {
                    agentVm.LastStateChange = DateTime.Now;
                }
            }

            // Counts and filters are recomputed after every information change, even one that
            // touched none of the branches above.
            await UpdateTabFilters();
        }

        private void OnReasonCodesAdded(object sender, ReasonCodesEventArgs args)
        {
            LoadReasonCodes(args.ReasonCodes);
        }

        private void OnReasonCodesRemoved(object sender, ReasonCodesEventArgs args)
        {
            RemoveReasonCodes(args.ReasonCodes);
        }

        /// <summary>
        /// The away option filters on Status.BeRightBack. The busy-only and in-call options share
        /// Status.Busy and differ only by their resource key. Worked trace: copying gives all,
        /// available, busy, away, offline; Insert(2) gives all, available, in call, busy, away,
        /// offline; replacing index 3 gives all, available, in call, busy only, away, offline.
        /// </summary>
        private void SetupFilters()
        {
            _allAgents = new AgentOptionViewModel(null, "");
            _availableAgents = new AgentOptionViewModel(Status.Available, "");
            _busyAgents = new AgentOptionViewModel(Status.Busy, "");
            _awayAgents = new AgentOptionViewModel(Status.BeRightBack, "");
            _offlineAgents = new AgentOptionViewModel(Status.Offline, "");
            _busyOnlyStateAgents = new AgentOptionViewModel(Status.Busy, "Status_Busy");
            _inCallAgents = new AgentOptionViewModel(Status.Busy, "State_InCall");

            OptionList = new List<AgentOptionViewModel>
            {
                _allAgents,
                _availableAgents,
                _busyAgents,
                _awayAgents,
                _offlineAgents
            };

            AdvOptionList = new List<AgentOptionViewModel>();
            AdvOptionList.AddRange(OptionList);
            AdvOptionList.Insert(2, _inCallAgents);
            AdvOptionList[3] = _busyOnlyStateAgents;
        }

        /// <summary>
        /// The option's Filter delegate becomes the view's predicate through its Invoke method.
        /// Refresh then re-evaluates every agent against it.
        /// </summary>
        private void SetSelectedOption(AgentOptionViewModel option)
        {
            if (option is { Filter: { } })
            {
                AgentsViewSource.Filter = option.Filter.Invoke;
            }

            AgentsViewSource.Refresh();
        }

        /// <summary>
        /// Own skills are refreshed first so that every SetFilters call below receives the current
        /// dictionary. The two advanced options also get their resource key. Counts are recomputed
        /// last.
        /// </summary>
        private async Task UpdateTabFilters()
        {
            await UpdateOwnSkillFilter();

            _allAgents.SetFilters(_agentSkillFilter, _agentOwnSkillFilter, _agentOwnSkills);
            _availableAgents.SetFilters(_agentSkillFilter, _agentOwnSkillFilter, _agentOwnSkills);
            _busyAgents.SetFilters(_agentSkillFilter, _agentOwnSkillFilter, _agentOwnSkills);
            _awayAgents.SetFilters(_agentSkillFilter, _agentOwnSkillFilter, _agentOwnSkills);
            _offlineAgents.SetFilters(_agentSkillFilter, _agentOwnSkillFilter, _agentOwnSkills);

            _busyOnlyStateAgents.SetAdvFilters(_agentSkillFilter, "Status_Busy", _agentOwnSkillFilter, _agentOwnSkills);
            _inCallAgents.SetAdvFilters(_agentSkillFilter, "State_InCall", _agentOwnSkillFilter, _agentOwnSkills);

            UpdateTabInformation();
        }

        /// <summary>
        /// Works on a snapshot of the list. Only the available option is updated with the extra
        /// true argument. When SelectedOption is still null, it differs from _allAgents, so the
        /// filter path runs and simply refreshes the view. Dispatcher.Invoke blocks until the UI
        /// thread has applied the change. Errors are logged.
        /// </summary>
        private void UpdateTabInformation(bool reset = false)
        {
            try
            {
                var agents = AgentCollection.ToList();

                _allAgents.Update(agents);
                _availableAgents.Update(agents, true);
                _busyAgents.Update(agents);
                _awayAgents.Update(agents);
                _offlineAgents.Update(agents);
                _busyOnlyStateAgents.Update(agents);
                _inCallAgents.Update(agents);

                if (!reset)
                {
                    // For example, right after ConfigureUccAsync sets _uccChanged, the first
                    // LoadAgents reapplies the filter here and clears the flag. With "all"
                    // selected and no UCC change, nothing is reapplied.
                    if (SelectedOption != _allAgents || _uccChanged)
                    {
                        _uccChanged = false;

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SetSelectedOption(_selectedOption);
                        });
                    }
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        AgentsViewSource.Refresh();
                    });
                }
            }
            catch (Exception exception)
            {
                _log.Error("UpdateTabInformation error", exception, nameof(UpdateTabInformation));
            }
        }

        /// <summary>
        /// Runs only when own-skill filtering is on and a UCC is configured. It prefers the
        /// matching agent already in the list. Otherwise it asks the agent manager and takes the
        /// first result's skills. If neither source finds the agent, the previous dictionary (empty
        /// at start) stays in place.
        /// </summary>
        private async Task UpdateOwnSkillFilter()
        {
            if (_agentOwnSkillFilter && _uccManager != null)
            {
                var agentVm = AgentCollection.ToList().FirstOrDefault(x => x.Agent.SipUri.Uri.Equals(AgentSipUri, StringComparison.OrdinalIgnoreCase));
                if (agentVm == null)
                {
                    var agents = await _agentManager.GetAgentsAsync(AgentSipUri, true);
                    if (agents != null && agents.Any())
                    {
                        _agentOwnSkills = agents.First().Skills;
                    }
                }
                else
                {
                    _agentOwnSkills = agentVm.Agent.Skills;
                }
             }
        }

        /// <summary>
        /// With no agents loaded, nothing is pushed and the filters are not recomputed.
        /// </summary>
        private async Task UpdateShowAgentPresenceType()
        {
            if (AgentCollection.Any())
            {
                foreach (var agentVm in AgentCollection)
                {
                    agentVm.ShowAgentUccPresence = _showAgentUccPresence;
                }

                await UpdateTabFilters();
            }
        }

        /// <summary>
        /// Supervisors get the configured timer mode and everyone else gets Off. Off stops the
        /// shared timer, and any other mode starts it. With an empty list nothing changes, so the
        /// timer keeps whatever state it had.
        /// </summary>
        private void UpdateShowAgentLastPresenceChangeTimerType()
        {
            try
            {
                if (AgentCollection.Any())
                {
                    lock (AgentCollection)
                    {
                        var showAgentTimerType = IsSupervisor ? _showAgentLastPresenceChangeTimer : LastPresenceChangeTimerOption.Off;

                        if (showAgentTimerType == LastPresenceChangeTimerOption.Off)
                        {
                            _reasonCodeTimer.Stop();
                        }
                        else
                        {
                            _reasonCodeTimer.Start();
                        }

                        foreach (var agentVm in AgentCollection.ToList())
                        {
                            agentVm.ShowAgentLastPresenceChangeTimer = showAgentTimerType;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error("UpdateShowAgentLastPresenceChangeTimerType error", exception, nameof(UpdateShowAgentLastPresenceChangeTimerType));
            }
        }

        /// <summary>
        /// Supervisor requires a configured UCC whose role includes the Supervisor flag and a
        /// logged-on identity. Any other case resets it to false.
        /// </summary>
        private void CheckIsSupervisor()
        {
            var isSupervisor = false;

            // Check if Supervisor
            if (_uccManager != null && _uccManager.Role.HasFlag(UccRole.Supervisor) && _identityService != null && _identityService.IsLoggedOn)
            {
                isSupervisor = true;
            }

            IsSupervisor = isSupervisor;
        }

        private async void OnHubConnectionTimedOut(object sender, HubConnectionTimedOutEventArgs args)
        {
            var uccUrl = args.Url;

            if (args.Url.Contains("signalr"))
            {
                uccUrl = uccUrl.Replace("/signalr/", string.Empty);
            }

            if (_uccManager == null ||
               (!_uccManager.DashboardServiceUrl.Equals(uccUrl, StringComparison.OrdinalIgnoreCase) &&
                !_uccManager.AttendantServiceUrl.Equals(uccUrl, StringComparison.OrdinalIgnoreCase)))
                return;

            switch (args.TimedOutState)
            {
                case HubConnectionTimedOutState.Disconnected:
                case HubConnectionTimedOutState.Failed:
                    // Invoke returns the async lambda's Task, so the await waits until unloading
                    // on the UI thread has finished.
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await UnloadAgents(_agentManager.Agents);
                        RemoveReasonCodes(_reasonCodeManager.UCCReasonCodes);
                    });
                    break;
                case HubConnectionTimedOutState.Reconnected:
                case HubConnectionTimedOutState.Connected:
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await LoadAgents(_agentManager.Agents);
                        await GetReasonCodes();
                    });
                    break;
            }
        }

        /// <summary>
        /// Duplicate registrations are kept, so an action added twice would be called twice per
        /// tick.
        /// </summary>
        private void RegisterOnReasonCodeTimerTick(Action<DateTime> action)
        {
            _reasonCodeTimerActions.Add(action);
        }

        private void DeRegisterOnReasonCodeTimerTick(Action<DateTime> action)
        {
            // Remove takes out only the first matching entry. An action that is not registered is
            // ignored.
            if (_reasonCodeTimerActions.Contains(action))
            {
                _reasonCodeTimerActions.Remove(action);
            }
        }

        /// <summary>
        /// Iterates over a snapshot so actions can be registered or removed during a tick.
        /// DateTime.Now is read separately for each action.
        /// </summary>
        private void OnReasonCodeTimerTick(object sender, System.EventArgs eventArgs)
        {
            foreach (var reasonCodeTimerAction in _reasonCodeTimerActions.ToList())
            {
                reasonCodeTimerAction(DateTime.Now);
            }
        }

        /// <summary>
        /// For each known key, takes the first value update in the commit and acts only if the
        /// parsed value differs from the stored one. A skill filter change and an own-skill filter
        /// change each trigger a full UpdateTabFilters, so both changing in one commit recomputes
        /// twice. int.Parse and bool.Parse throw on malformed values.
        /// </summary>
        private async void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
            {
                var agentOrderDirectionUpdate = eventArgs.CommitUpdates.FirstOrDefault(u =>
                    u.UpdateType == UpdateType.Value && u.ConfigurableItem.Name.Equals("AgentOrderDirection", StringComparison.OrdinalIgnoreCase));
                if (agentOrderDirectionUpdate != null)
                {
                    var updatedValue = (agentOrderDirectionUpdate.ConfigurableItem as ConfigurableValue).Value;
                    if (_agentOrderDirection != updatedValue)
                    {
                        // Stored only; this field feeds neither the sort nor the filters.
                        _agentOrderDirection = updatedValue;
                    }
                }

                var agentSkillFilterValueUpdate = eventArgs.CommitUpdates.FirstOrDefault(u =>
                    u.UpdateType == UpdateType.Value && u.ConfigurableItem.Name.Equals("AgentSkillFilter", StringComparison.OrdinalIgnoreCase));
                if (agentSkillFilterValueUpdate != null)
                {
                    var updatedValue = int.Parse((agentSkillFilterValueUpdate.ConfigurableItem as ConfigurableValue).Value);
                    if (_agentSkillFilter != updatedValue)
                    {
                        _agentSkillFilter = updatedValue;
                        await UpdateTabFilters();
                    }
                }

                var agentOwnSkillFilterUpdate = eventArgs.CommitUpdates.FirstOrDefault(u =>
                    u.UpdateType == UpdateType.Value && u.ConfigurableItem.Name.Equals("AgentOwnSkillFilter", StringComparison.OrdinalIgnoreCase));
                if (agentOwnSkillFilterUpdate != null)
                {
                    var updatedValue = bool.Parse((agentOwnSkillFilterUpdate.ConfigurableItem as ConfigurableValue).Value);
                    if (_agentOwnSkillFilter != updatedValue)
                    {
                        _agentOwnSkillFilter = updatedValue;
                        await UpdateTabFilters();
                    }
                }

                var showAgentUccPresenceUpdate = eventArgs.CommitUpdates.FirstOrDefault(u =>
                    u.UpdateType == UpdateType.Value && u.ConfigurableItem.Name.Equals("ShowAgentUccPresence", StringComparison.OrdinalIgnoreCase));
                if (showAgentUccPresenceUpdate != null)
                {
                    var updatedValue = bool.Parse((showAgentUccPresenceUpdate.ConfigurableItem as ConfigurableValue).Value);
                    if (_showAgentUccPresence != updatedValue)
                    {
                        _showAgentUccPresence = updatedValue;
                        await UpdateShowAgentPresenceType();
                    }
                }

                var showAgentLastPresenceChangeTimerUpdate = eventArgs.CommitUpdates.FirstOrDefault(u =>
                    u.UpdateType == UpdateType.Value && u.ConfigurableItem.Name.Equals("ShowAgentLastPresenceChangeTimer", StringComparison.OrdinalIgnoreCase));
                if (showAgentLastPresenceChangeTimerUpdate != null)
                {
                    // If parsing fails, updatedValue holds the enum's default value and is
                    // compared like any other value.
                    System.Enum.TryParse((showAgentLastPresenceChangeTimerUpdate.ConfigurableItem as ConfigurableValue).Value.ToString(), out LastPresenceChangeTimerOption updatedValue);
                    if (_showAgentLastPresenceChangeTimer != updatedValue)
                    {
                        _showAgentLastPresenceChangeTimer = updatedValue;
                        // The role is recomputed first so the new timer mode is applied only to
                        // supervisors.
                        CheckIsSupervisor();
                        UpdateShowAgentLastPresenceChangeTimerType();
                    }
                }
            }
        }

        /// <summary>
        /// Raised only by the UCC group that SetConfiguration subscribed to. A changed
        /// IsRemotePresence value is copied into the property, which notifies bindings.
        /// </summary>
        private void OnUccCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
            {
                var isRemotePresenceUpdate = eventArgs.CommitUpdates.FirstOrDefault(u =>
                    u.UpdateType == UpdateType.Value && u.ConfigurableItem.Name.Equals("IsRemotePresence", StringComparison.OrdinalIgnoreCase));
                if (isRemotePresenceUpdate != null)
                {
                    var updatedValue = bool.Parse((isRemotePresenceUpdate.ConfigurableItem as ConfigurableValue).Value);
                    if (IsRemotePresence != updatedValue)
                    {
                        IsRemotePresence = updatedValue;
                    }
                }
            }
        }

        #region Private declarations

        private static readonly Logger _log = new Logger("AgentOverviewViewModel", false);
        private readonly DispatcherTimer _reasonCodeTimer;
        /// <summary>
        /// Per-agent tick callbacks, managed through Register/DeRegisterOnReasonCodeTimerTick and
        /// called by OnReasonCodeTimerTick.
        /// </summary>
        private readonly List<Action<DateTime>> _reasonCodeTimerActions;
        /// <summary>
        /// Shared by AgentCollection and ReasonCodes, both for binding synchronization and for
        /// every write to them.
        /// </summary>
        private readonly object _collectionLock = new object();

        /// <summary>
        /// Null until ConfigureUccAsync receives a manager. Most handlers check it and skip their
        /// work while it is null.
        /// </summary>
        private IUccManager _uccManager;
        private ICollectionView _agentsViewSource;
        private IReasonCodeManager _reasonCodeManager;
        private IAgentManager _agentManager;

        private AgentOptionViewModel _inCallAgents;
        private AgentOptionViewModel _busyOnlyStateAgents;
        /// <summary>
        /// Null until the view selects an option, and UpdateTabInformation treats null as "not
        /// all".
        /// </summary>
        private AgentOptionViewModel _selectedOption;
        private AgentOptionViewModel _allAgents;
        private AgentOptionViewModel _availableAgents;
        private AgentOptionViewModel _busyAgents;
        private AgentOptionViewModel _awayAgents;
        private AgentOptionViewModel _offlineAgents;

        /// <summary>
        /// The UCC-specific configuration group found by SetConfiguration, or null when none
        /// matches.
        /// </summary>
        private ConfigurableGroup _uccConfig;
        private string _agentOrderDirection;
        private int _agentSkillFilter;
        private bool _agentOwnSkillFilter;
        /// <summary>
        /// Starts empty and is replaced rather than changed in place by UpdateOwnSkillFilter.
        /// Options keep the dictionary they were last given until the next UpdateTabFilters.
        /// </summary>
        private Dictionary<string, int> _agentOwnSkills;

        private bool _isRemotePresence;
        private bool _isSupervisor;

        private bool _showAgentUccPresence;
        private LastPresenceChangeTimerOption _showAgentLastPresenceChangeTimer;
        private IIdentityService _identityService;

        /// <summary>
        /// Set when the UCC is switched and cleared the first time UpdateTabInformation reapplies
        /// the filter.
        /// </summary>
        private bool _uccChanged;

        #endregion
    }
}
