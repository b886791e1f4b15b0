// Stand-in for the contact-centre (UCC) server behind the hubs the UccManager of the hub adapter connects to: one
// contact centre in memory per hub address, with its agents (skills, roles, presence, reason code, logon state),
// reason codes, call-on-behalf lines and the contact centres it announces (discovery); its calls, e-mails,
// wrap-ups, supervisor legs and statistics are in ContactCentre.Calls.cs. A test or an example plays the server's
// part through its public members: it opens a contact centre at an address, adds agents, lets calls arrive, be
// accepted and end. A hub address at which none is opened is served by nobody.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Solsaren.Jalvatra.Client.Interface.Exceptions;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.DashboardService.Common.Model.Configuration;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public sealed partial class ContactCentre
    {
        private static readonly List<ContactCentre> _open = new List<ContactCentre>();

        private readonly object _sync = new object();
        private readonly Queue<Action> _outbox = new Queue<Action>();
        private int _depth;
        private readonly TimeProvider _clock;
        private readonly List<Agent> _agents = new List<Agent>();
        private readonly List<UccReasonCode> _reasonCodes = new List<UccReasonCode>();
        private readonly List<Line> _lines = new List<Line>();
        private readonly List<ContactCentre> _announced = new List<ContactCentre>();
        private readonly List<HubConnection> _connections = new List<HubConnection>();
        private readonly List<HubConnection> _attendants = new List<HubConnection>();
        private readonly Dictionary<HubConnection, string> _registeredAgents = new Dictionary<HubConnection, string>();
        private NetworkCredential _account;
        private string _displayName;
        private StatisticsSlaSettings _slaSettings;

        private ContactCentre(string hubAddress, string name, TimeProvider clock)
        {
            HubAddress = hubAddress;
            Name = name;
            _displayName = name;
            _clock = clock;
            _slaSettings = new StatisticsSlaSettings(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(40),
                "DialoguesAcceptedSla1 / (DialoguesHandled + DialoguesMissed) * 100");
        }

        /// <summary>
        /// A contact centre was opened; lost hub connections come back to it.
        /// </summary>
        internal static event Action<ContactCentre> Opened;

        /// <summary>
        /// The address whose hubs this contact centre serves: the address itself and every address below it,
        /// e.g. "http://ucc.example/AttendantService" and "http://ucc.example/DashboardService" for
        /// "http://ucc.example".
        /// </summary>
        public string HubAddress { get; }

        /// <summary>
        /// The contact centre's name, under which it is announced to other contact centres' agents.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The name the contact centre reports to its clients.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set => Locked(() =>
            {
                _displayName = value;
                SendTo(_connections, m => m.OnDisplayName(value));
            });
        }

        /// <summary>
        /// The wrap-up (discharge) time after a call; none when zero.
        /// </summary>
        public TimeSpan WrapUpTime { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// What the contact centre does when a logoff would leave a skill with waiting calls without an active
        /// agent: Confirm asks the agent to confirm (a forced logoff goes through), Request logs off with a
        /// warning, Error refuses.
        /// </summary>
        public FeedbackType LogoffFeedback { get; set; } = FeedbackType.Confirm;

        public StatisticsSlaSettings SlaSettings
        {
            get => _slaSettings;
            set => Locked(() =>
            {
                _slaSettings = value;
                SendTo(_slaSubscribers, m => m.Statistics.OnSlaSettings(value));
            });
        }

        public IReadOnlyList<Agent> Agents => Locked(() => _agents.ToList());

        /// <summary>
        /// The contact centre's clock: now in UTC.
        /// </summary>
        internal DateTime Now => _clock.GetUtcNow().UtcDateTime;

        /// <summary>
        /// Local time minus the contact centre's (UTC) time.
        /// </summary>
        internal TimeSpan UtcOffset => _clock.GetLocalNow().Offset;

        /// <summary>
        /// Opens a contact centre at <paramref name="hubAddress"/>, replacing one opened there before. Its times
        /// and wrap-up timers follow <paramref name="clock"/> (the system clock by default).
        /// </summary>
        public static ContactCentre Open(string hubAddress, string name, TimeProvider clock = null)
        {
            var centre = new ContactCentre(hubAddress.TrimEnd('/'), name, clock ?? TimeProvider.System);
            List<ContactCentre> replaced;
            lock (_open)
            {
                replaced = _open.Where(c => c.HubAddress.Equals(centre.HubAddress, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            replaced.ForEach(c => c.Close());
            lock (_open)
            {
                _open.Add(centre);
            }

            Opened?.Invoke(centre);
            return centre;
        }

        /// <summary>
        /// The contact centre serving a hub, or null.
        /// </summary>
        internal static ContactCentre At(string hubUrl)
        {
            var url = hubUrl?.TrimEnd('/') ?? string.Empty;
            lock (_open)
            {
                return _open.Where(c => url.Equals(c.HubAddress, StringComparison.OrdinalIgnoreCase)
                        || url.StartsWith(c.HubAddress + "/", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(c => c.HubAddress.Length).FirstOrDefault();
            }
        }

        /// <summary>
        /// Stops serving: every hub connection to this contact centre is lost.
        /// </summary>
        public void Close()
        {
            lock (_open)
            {
                _open.Remove(this);
            }

            List<HubConnection> lost;
            lock (_sync)
            {
                lost = _connections.ToList();
                lost.ForEach(Detach);
            }

            lost.ForEach(c => c.Lost());
        }

        /// <summary>
        /// Lets hub connections in only with this account (else any Windows user).
        /// </summary>
        public void RequireAccount(string userName, string password)
        {
            Locked(() => _account = new NetworkCredential(userName, password));
        }

        public Agent AddAgent(string sipUri, string displayName, UccRole roles, IDictionary<string, int> skills = null)
        {
            return Locked(() =>
            {
                if (Find(sipUri) != null)
                {
                    throw new InvalidOperationException($"{sipUri} is already an agent of {Name}");
                }

                var agent = new Agent(this, sipUri, displayName, roles, skills);
                _agents.Add(agent);
                agent.Skills.Keys.ToList().ForEach(EnsureQueue);
                SyncAgents();
                return agent;
            });
        }

        public void RemoveAgent(string sipUri)
        {
            Locked(() =>
            {
                var agent = Require(sipUri);
                if (agent.Session is { } session)
                {
                    Release(session, agent, session.State == Hunting ? WaitingForAgents : session.State);
                }

                _agents.Remove(agent);
                SyncAgents();
                Route();
            });
        }

        public Agent FindAgent(string sipUri)
        {
            return Locked(() => Find(sipUri));
        }

        /// <summary>
        /// The agent logs on (starts), as from another client.
        /// </summary>
        public void LogOn(string sipUri)
        {
            Locked(() => SetActive(Require(sipUri), true));
        }

        public void LogOff(string sipUri)
        {
            Locked(() => SetActive(Require(sipUri), false));
        }

        /// <summary>
        /// The agent's own client reports its presence (an availability number: 3500 available, 6500 busy, 9500
        /// do not disturb, 12500 be right back, 15500 away, 18000 offline).
        /// </summary>
        public void ReportPresence(string sipUri, long availability, string activityToken = null)
        {
            Locked(() => UpdatePresence(sipUri, new AgentPresence { Presence = availability, ActivityToken = activityToken }));
        }

        public UccReasonCode AddReasonCode(string name, int code, long availabilityValue)
        {
            return Locked(() =>
            {
                var reasonCode = new UccReasonCode(name, code, availabilityValue);
                _reasonCodes.Add(reasonCode);
                var reasonCodes = _reasonCodes.ToList();
                SendTo(_attendants, m => m.ReasonCodes.Sync(reasonCodes));

                return reasonCode;
            });
        }

        /// <summary>
        /// A line agents may call out on: the given agents, or every agent when none is given.
        /// </summary>
        public void AddEndpoint(string uri, string lineUri, string displayName, bool enabled = true, params string[] agentSipUris)
        {
            Locked(() => _lines.Add(new Line(uri, lineUri, displayName, enabled, new HashSet<string>(agentSipUris, StringComparer.OrdinalIgnoreCase))));
        }

        /// <summary>
        /// Announces <paramref name="contactCentre"/> to those of its agents that discover over this one.
        /// </summary>
        public void Announce(ContactCentre contactCentre)
        {
            Locked(() => _announced.Add(contactCentre));
        }

        internal void Attach(HubConnection connection)
        {
            Locked(() => _connections.Add(connection));
        }

        internal void Detach(HubConnection connection)
        {
            Locked(() =>
            {
                _connections.Remove(connection);
                _attendants.Remove(connection);
                _registeredAgents.Remove(connection);
                _dashboards.Remove(connection);
                _rowSubscriptions.RemoveAll(s => s.Connection == connection);
                _slaSubscribers.Remove(connection);
            });
        }

        internal bool Admits(NetworkCredential credentials)
        {
            return Locked(() => _account == null || (credentials != null
                && _account.UserName.Equals(credentials.UserName, StringComparison.OrdinalIgnoreCase)
                && _account.Password == credentials.Password));
        }

        /// <summary>
        /// The attendant hub sends the agents to this connection, and their changes from now on.
        /// </summary>
        internal void RegisterConnection(HubConnection connection)
        {
            Locked(() =>
            {
                if (!_attendants.Contains(connection))
                {
                    _attendants.Add(connection);
                }

                var agents = _agents.ToList();
                var displayName = DisplayName;
                SendTo(new[] { connection }, m =>
                {
                    m.Agents.Sync(agents);
                    m.OnDisplayName(displayName);
                });
            });
        }

        /// <summary>
        /// The connection speaks for the agent: its calls, wrap-ups and state go to it.
        /// </summary>
        internal void RegisterAgent(HubConnection connection, string agentSipUri)
        {
            Locked(() => _registeredAgents[connection] = Require(agentSipUri).SipAddress);
        }

        /// <summary>
        /// A contact centre that does not know the agent has no state to send (the clients take the null
        /// reference as "registered, but no agent state").
        /// </summary>
        internal void AgentState(HubConnection connection, string agentSipUri)
        {
            Locked(() =>
            {
                var agent = Find(agentSipUri) ?? throw new NullReferenceException($"{Name} has no state for {agentSipUri}");
                SendTo(new[] { connection }, m => m.OnAgentState(agent));
            });
        }

        internal AgentStateEventCallback Logon(string agentSipUri)
        {
            return Locked(() =>
            {
                var agent = Find(agentSipUri) ?? throw new AgentStateException($"{agentSipUri} is no agent of {Name}");
                if (!agent.Formal)
                {
                    return Answer(agent, FeedbackType.Error, new Message("AgentNotFormal", "Logon refused: the agent has no formal role.", MessageType.Information));
                }

                SetActive(agent, true);
                return Answer(agent, LogoffFeedback);
            });
        }

        internal AgentStateEventCallback Logoff(string agentSipUri, bool force)
        {
            return Locked(() =>
            {
                var agent = Find(agentSipUri) ?? throw new AgentStateException($"{agentSipUri} is no agent of {Name}");
                if (!agent.Formal)
                {
                    return Answer(agent, FeedbackType.Error, new Message("AgentNotFormal", "Logoff refused: the agent has no formal role.", MessageType.Information));
                }

                if (!agent.Active)
                {
                    return Answer(agent, FeedbackType.Error, new Message("AgentAlreadyInactive", "Logoff: the agent is already inactive.", MessageType.Information));
                }

                var skill = force ? null : agent.Skills.Keys.FirstOrDefault(s => _sessions.Any(c => (c.State == WaitingForAgents || c.State == Hunting) && s.Equals(c.Skill, StringComparison.OrdinalIgnoreCase))
                    && !_agents.Any(a => a != agent && a.Active && a.Skills.ContainsKey(s)));
                if (skill != null)
                {
                    var message = new Message("LastAgentForSkill", $"Logoff: you are the last agent for skill {skill} with calls waiting.", MessageType.Information);
                    if (LogoffFeedback != FeedbackType.Request)
                    {
                        return Answer(agent, LogoffFeedback, message);
                    }

                    SetActive(agent, false);
                    return Answer(agent, FeedbackType.Request, message);
                }

                SetActive(agent, false);
                return Answer(agent, LogoffFeedback);
            });
        }

        internal void UpdatePresence(string agentSipUri, AgentPresence agentPresence)
        {
            Locked(() =>
            {
                var agent = Require(agentSipUri);
                agent.Change(() => agent.SetClientPresence(ToPresence(agentPresence.Presence), agentPresence.ActivityToken));
                if (!string.IsNullOrEmpty(agentPresence.DisplayName))
                {
                    agent.DisplayName = agentPresence.DisplayName;
                }

                Route();
            });
        }

        /// <summary>
        /// presenceState: 0 available, 1 away, 2 busy; it replaces a reason code.
        /// </summary>
        internal void SetRemotePresence(string agentSipUri, int presenceState)
        {
            Locked(() =>
            {
                var agent = Require(agentSipUri);
                var presence = presenceState switch
                {
                    0 => Presence.Available,
                    1 => Presence.Away,
                    2 => Presence.Busy,
                    _ => throw new ArgumentOutOfRangeException(nameof(presenceState), presenceState, "Not a presence of " + Name)
                };
                agent.Change(() => agent.SetPresence(presence, string.Empty));
                Route();
            });
        }

        /// <summary>
        /// Code 0 takes the reason code away; another gives the agent the reason code and its presence.
        /// </summary>
        internal void SetReasonCode(string agentSipUri, int code)
        {
            Locked(() =>
            {
                var agent = Require(agentSipUri);
                if (code == 0)
                {
                    agent.Change(() => agent.SetPresence(null, string.Empty));
                }
                else
                {
                    var reasonCode = _reasonCodes.FirstOrDefault(r => r.Code == code) ?? throw new ArgumentException($"{Name} has no reason code {code}", nameof(code));
                    agent.Change(() => agent.SetPresence(ToPresence(reasonCode.AvailabilityValue), reasonCode.Name));
                }

                Route();
            });
        }

        internal void SendReasonCodes(HubConnection connection)
        {
            Locked(() =>
            {
                var reasonCodes = _reasonCodes.ToList();
                SendTo(new[] { connection }, m => m.ReasonCodes.Sync(reasonCodes));
            });
        }

        internal List<IAgent> AgentsWith(string sipUri)
        {
            return Locked(() => _agents.Where(a => a.SipAddress.Equals(sipUri, StringComparison.OrdinalIgnoreCase)).Cast<IAgent>().ToList());
        }

        internal List<IUccEndpoint> Endpoints(string uccName, string agentSipUri)
        {
            return Locked(() =>
            {
                var agent = Require(agentSipUri);
                return _lines.Where(l => l.Agents.Count == 0 || l.Agents.Contains(agent.SipAddress))
                    .Select(l => (IUccEndpoint)new UccEndpoint(uccName, l.Uri, l.LineUri, l.DisplayName, l.Enabled, l.Uri == agent.ActiveEndpoint))
                    .ToList();
            });
        }

        internal void SetActiveEndpoint(string agentSipUri, string uri)
        {
            Locked(() =>
            {
                var agent = Require(agentSipUri);
                var line = _lines.FirstOrDefault(l => l.Uri == uri && l.Enabled && (l.Agents.Count == 0 || l.Agents.Contains(agent.SipAddress)))
                    ?? throw new InvalidOperationException($"{agentSipUri} may not call on behalf of {uri}");
                agent.ActiveEndpoint = line.Uri;
                SendTo(_attendants, m => m.CallOnBehalf.OnActiveEndpoint(agent.SipAddress, line.Uri));
            });
        }

        /// <summary>
        /// The announced contact centres that are open and know the agent, with hubs below their addresses and
        /// the identities of the asking manager's hubs.
        /// </summary>
        internal List<UccManagerInfo> Discover(string agentSipUri, UccManagerInfo askedBy)
        {
            var announced = Locked(() => _announced.ToList());
            lock (_open)
            {
                announced = announced.Where(_open.Contains).ToList();
            }

            return announced.Where(c => c.FindAgent(agentSipUri) != null).Select(c =>
            {
                var info = new UccManagerInfo(c.Name);
                foreach (var service in askedBy.Services)
                {
                    var path = service.ServiceInfoType switch
                    {
                        ServiceInfoType.Dashboard => "/DashboardService",
                        ServiceInfoType.CallControl => "/AttendantService",
                        _ => "/remotepresence/signalr/hubs"
                    };
                    info.Services.Add(new UccServiceInfo(c.HubAddress + path, c.Name, service.Identity, service.ServiceInfoType));
                }

                return info;
            }).ToList();
        }

        private static AgentStateEventCallback Answer(Agent agent, FeedbackType feedback, params Message[] messages)
        {
            return new AgentStateEventCallback(agent.Formal, agent.Active, messages, feedback);
        }

        /// <summary>
        /// The presence of an availability number, by its band.
        /// </summary>
        private static Presence ToPresence(long availability)
        {
            return availability switch
            {
                >= 18000 => Presence.Offline,
                >= 12000 => Presence.Away,
                >= 9000 => Presence.DoNotDisturb,
                >= 6000 => Presence.Busy,
                >= 3000 => Presence.Available,
                _ => Presence.Unknown
            };
        }

        private void SetActive(Agent agent, bool active)
        {
            if (agent.Active == active)
            {
                return;
            }

            agent.Change(() => agent.SetActive(active));
            SendTo(RegisteredFor(agent.SipAddress), m => m.OnAgentState(agent));

            if (!active && agent.Session is { State: Hunting } session)
            {
                Release(session, agent, WaitingForAgents);
            }

            Route();
        }

        private void SyncAgents()
        {
            var agents = _agents.ToList();
            SendTo(_attendants, m => m.Agents.Sync(agents));
        }

        private Agent Find(string sipUri)
        {
            return _agents.FirstOrDefault(a => a.SipAddress.Equals(sipUri, StringComparison.OrdinalIgnoreCase));
        }

        private Agent Require(string sipUri)
        {
            return Find(sipUri) ?? throw new InvalidOperationException($"{sipUri} is no agent of {Name}");
        }

        /// <summary>
        /// The connections that speak for the agent.
        /// </summary>
        private List<HubConnection> RegisteredFor(string agentSipUri)
        {
            return _registeredAgents.Where(r => r.Value.Equals(agentSipUri, StringComparison.OrdinalIgnoreCase)).Select(r => r.Key).ToList();
        }

        /// <summary>
        /// What the hubs send goes out once the contact centre's state is left, so no listener runs inside it.
        /// </summary>
        internal void Send(Action notification)
        {
            _outbox.Enqueue(notification);
        }

        private void SendTo(IEnumerable<HubConnection> connections, Action<UccManager> notification)
        {
            foreach (var manager in connections.Select(c => c.Manager).ToList())
            {
                Send(() => notification(manager));
            }
        }

        private void Locked(Action action)
        {
            Locked<object>(() =>
            {
                action();
                return null;
            });
        }

        private T Locked<T>(Func<T> function)
        {
            T result;
            lock (_sync)
            {
                _depth++;
                try
                {
                    result = function();
                }
                finally
                {
                    _depth--;
                }
            }

            while (true)
            {
                Action notification;
                lock (_sync)
                {
                    if (_depth > 0 || _outbox.Count == 0)
                    {
                        return result;
                    }

                    notification = _outbox.Dequeue();
                }

                notification();
            }
        }

        private sealed record Line(string Uri, string LineUri, string DisplayName, bool Enabled, HashSet<string> Agents);
    }
}
