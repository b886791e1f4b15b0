using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.Core.Authentication;
using Solsaren.Jalvatra.Client.Core.Search;
using Solsaren.Jalvatra.Client.Core.Ucc;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Interface.Search;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Core
{
    /// <summary>
    /// The client's user, contacts and conversations (handed in by Setup), and the contact centres
    /// (UCCs) the program added. Its managers gather the contact centres' managers: agent events,
    /// call-on-behalf endpoints and supervisor events come from every added contact centre (their
    /// readers tell the contact centres apart); queues, calls, e-mails, statistics, reason codes
    /// and wrap-up come from the selected one (UccChanged), whose data they also show. A call goes
    /// to the contact centre passed in, else to the selected one.
    /// </summary>
    public class Core : ICore
    {
        private static readonly Logger _log = new Logger(nameof(Core));

        private readonly List<IUccManager> _uccManagers;
        private readonly List<UccManagerAggregate> _aggregates;

        private string _selectedUccName;
        private SecurityMessage _securityMessage;

        public Core()
        {
            _log.Debug("ctor", caller: ".ctor");

            _uccManagers = new List<IUccManager>();
            _selectedUccName = string.Empty;

            var agentManager = new AgentManager(this);
            var queueManager = new QueueManager(this);
            var sessionManager = new SessionManager(this);
            var statisticsManager = new StatisticsManager(this);
            var reasonCodeManager = new ReasonCodeManager(this);
            var wrapUpManager = new WrapUpManager(this);
            var supervisorManager = new SupervisorManager(this);
            var callOnBehalfManager = new CallOnBehalfManager(this);
            var emailStateManager = new EmailStateManager(this);
            _aggregates = new List<UccManagerAggregate>
            {
                agentManager, queueManager, sessionManager, statisticsManager, reasonCodeManager,
                wrapUpManager, supervisorManager, callOnBehalfManager, emailStateManager
            };

            AgentManager = agentManager;
            QueueManager = queueManager;
            SessionManager = sessionManager;
            StatisticsManager = statisticsManager;
            ReasonCodeManager = reasonCodeManager;
            WrapUpManager = wrapUpManager;
            SupervisorManager = supervisorManager;
            CallOnBehalfManager = callOnBehalfManager;
            EmailStateManager = emailStateManager;
            DciManager = new DciManager(this);

            SearchManager = new SearchManager();
            IdentityManager = new IdentityManager();
            AuthenticationManager = new AuthenticationManager();
        }

        public event EventHandler<UccManagerEventArgs> UccManagerAdded;

        public event EventHandler<UccManagerEventArgs> UccManagerRemoved;

        /// <summary>
        /// Raised by DiscoverAsync; the sender is the contact centre that announced the others.
        /// </summary>
        public event EventHandler<DiscoveredUccManager> DiscoveredUccManager;

        public ISelf Self { get; private set; }

        public IContactManager ContactManager { get; private set; }

        public IConversationManager ConversationManager { get; private set; }

        public IAgentManager AgentManager { get; }

        public IQueueManager QueueManager { get; }

        public ISessionManager SessionManager { get; }

        public IStatisticsManager StatisticsManager { get; }

        public IReasonCodeManager ReasonCodeManager { get; }

        public IWrapUpManager WrapUpManager { get; }

        public ISupervisorManager SupervisorManager { get; }

        public ICallOnBehalfManager CallOnBehalfManager { get; }

        public IDciManager DciManager { get; }

        public IEmailStateManager EmailStateManager { get; }

        public ISearchManager SearchManager { get; }

        public IIdentityManager IdentityManager { get; }

        public IAuthenticationManager AuthenticationManager { get; }

        /// <summary>
        /// The added contact centres, in the order they were added.
        /// </summary>
        public IEnumerable<IUccManager> UccManagers
        {
            get
            {
                lock (_uccManagers)
                {
                    return _uccManagers.ToList();
                }
            }
        }

        /// <summary>
        /// The added contact centre named by the last UccChanged; null while none is.
        /// </summary>
        internal IUccManager SelectedUccManager
        {
            get
            {
                lock (_uccManagers)
                {
                    return _uccManagers.FirstOrDefault(u => string.Equals(u.Name, _selectedUccName, StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// Teams gives only the user; contacts and conversations stay unset.
        /// </summary>
        public void Setup(ISelf self)
        {
            _log.Debug(nameof(Setup));
            Self = self;
        }

        public void Setup(ISelf self, IContactManager contactManager, IConversationManager conversationManager)
        {
            _log.Debug(nameof(Setup));
            Self = self;
            ContactManager = contactManager;
            ConversationManager = conversationManager;
        }

        /// <summary>
        /// Selects the contact centre of this name; an empty name selects none. The name is kept,
        /// so a contact centre of that name added later is the selected one.
        /// </summary>
        public void UccChanged(string uccName)
        {
            _log.Info($"{nameof(UccChanged)} {uccName}");
            _selectedUccName = uccName ?? string.Empty;
        }

        /// <summary>
        /// Creates the contact centre's manager; it is not added, and contacts nothing until it is
        /// initialised. The security message is kept for the contact centres discovered later.
        /// </summary>
        public IUccManager CreateUccManager(UccManagerInfo uccManagerInfo, CancellationToken token, SecurityMessage securityMessage)
        {
            _log.Debug($"{nameof(CreateUccManager)} {uccManagerInfo.Name}");

            if (securityMessage != null)
            {
                _securityMessage = securityMessage;
            }

            return new UccManager(uccManagerInfo, token, securityMessage);
        }

        /// <summary>
        /// Adding a manager already added does nothing.
        /// </summary>
        public void AddUccManager(IUccManager uccManager)
        {
            lock (_uccManagers)
            {
                if (_uccManagers.Contains(uccManager))
                {
                    return;
                }

                _uccManagers.Add(uccManager);
            }

            _log.Info($"{nameof(AddUccManager)} {uccManager.Name}");

            foreach (var aggregate in _aggregates)
            {
                aggregate.Attach(uccManager);
            }

            UccManagerAdded?.Invoke(this, new UccManagerEventArgs(uccManager));
        }

        /// <summary>
        /// Removing a manager that was not added (a discovered one never switched on) does nothing.
        /// </summary>
        public void RemoveUccManager(IUccManager uccManager)
        {
            lock (_uccManagers)
            {
                if (!_uccManagers.Remove(uccManager))
                {
                    return;
                }
            }

            _log.Info($"{nameof(RemoveUccManager)} {uccManager.Name}");

            foreach (var aggregate in _aggregates)
            {
                aggregate.Detach(uccManager);
            }

            UccManagerRemoved?.Invoke(this, new UccManagerEventArgs(uccManager));
        }

        /// <summary>
        /// Asks the contact centre for the others it announces to the agent and creates a manager
        /// for each (not added); they are raised as DiscoveredUccManager, also when there are none.
        /// </summary>
        public async Task DiscoverAsync(IUccManager uccManager, string agentSipUri)
        {
            _log.Debug($"{nameof(DiscoverAsync)} {uccManager.Name} {agentSipUri}");

            var uccManagerInfos = await uccManager.DiscoverAsync(agentSipUri);
            var discovered = (uccManagerInfos ?? Enumerable.Empty<UccManagerInfo>())
                .Select(info => CreateUccManager(info, CancellationToken.None, _securityMessage))
                .ToList();

            DiscoveredUccManager?.Invoke(uccManager, new DiscoveredUccManager(discovered));
        }

        /// <summary>
        /// Connects every added contact centre again with the new token.
        /// </summary>
        public async Task UpdateAdaptersConnectionAsync(SecurityMessage securityMessage, string agentSipUri)
        {
            _log.Debug(nameof(UpdateAdaptersConnectionAsync));

            _securityMessage = securityMessage;

            await Task.WhenAll(UccManagers.Select(u => u.UpdateConnectionAsync(securityMessage, agentSipUri)));
        }
    }
}
