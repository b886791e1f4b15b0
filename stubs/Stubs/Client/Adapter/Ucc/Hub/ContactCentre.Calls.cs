// Stand-in for the contact-centre (UCC) server behind the hubs of the hub adapter (see ContactCentre.cs): its
// queues (one per skill), calls and e-mails, the routing of waiting calls to free agents, wrap-up timers, the
// supervisor's legs, and the statistics and statistics rows of the calls that ended. A test or an example lets a
// call arrive (Call), be accepted (Accept) and end (HangUp); an agent dials out through DciManager.DialAsync.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.DashboardService.Common.Model.ContextChannel;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public sealed partial class ContactCentre
    {
        internal const string WaitingForAgents = "WaitingForAgents";
        internal const string Hunting = "Hunting";
        internal const string Connecting = "Connecting";
        internal const string Connected = "Connected";
        internal const string Disconnected = "Disconnected";
        internal const string Inbound = "Inbound";
        internal const string Outbound = "Outbound";

        private readonly List<UccQueue> _queues = new List<UccQueue>();
        private readonly List<Session> _sessions = new List<Session>();
        private readonly List<UccEmailState> _emailStates = new List<UccEmailState>();
        private readonly List<SupervisorLeg> _legs = new List<SupervisorLeg>();
        private readonly List<CallRecord> _calls = new List<CallRecord>();
        private readonly List<HubConnection> _dashboards = new List<HubConnection>();
        private readonly List<RowSubscription> _rowSubscriptions = new List<RowSubscription>();
        private readonly List<HubConnection> _slaSubscribers = new List<HubConnection>();
        private readonly Dictionary<(string Skill, string Agent), Guid> _rowIds = new Dictionary<(string Skill, string Agent), Guid>();

        public IReadOnlyList<Session> Sessions => Locked(() => _sessions.ToList());

        public IReadOnlyList<SupervisorLeg> SupervisorLegs => Locked(() => _legs.ToList());

        /// <summary>
        /// The statistics of the calls that ended.
        /// </summary>
        public IStatistics Statistics => Locked(() => new UccStatistics(_calls));

        /// <summary>
        /// A customer calls the queue of <paramref name="skill"/>; the call is offered to the free agent with the
        /// highest level in the skill, or waits for one.
        /// </summary>
        public Session Call(string customerSipUri, string skill)
        {
            return Locked(() =>
            {
                EnsureQueue(skill);
                var now = Now;
                var session = new Session(new CallStateV14 { CallId = Guid.NewGuid().ToString(), Skill = skill, CustomerSipAddress = customerSipUri, InQueueSince = now, ConnectedSince = now })
                {
                    SessionType = Inbound
                };
                SetState(session, WaitingForAgents);
                _sessions.Add(session);
                SyncSessions();
                Route();
                return session;
            });
        }

        /// <summary>
        /// The agent takes the call offered to it, or the customer answers the call an agent dialled.
        /// </summary>
        public void Accept(string callId)
        {
            Locked(() =>
            {
                var session = RequireSession(callId);
                if (session.State != Hunting && session.State != Connecting)
                {
                    throw new InvalidOperationException($"Call {callId} is {session.State}, not offered");
                }

                var agent = Require(session.AgentSipAddress);
                session.AcceptedSince = Now;
                agent.Change(() => SetState(session, Connected));
                var since = session.AcceptedSince;
                var dischargeTime = WrapUpTime.TotalSeconds;
                SendTo(RegisteredFor(agent.SipAddress), m => m.WrapUp.OnDialogueConnected(agent.SipAddress, since, dischargeTime));
            });
        }

        /// <summary>
        /// A call ends (its agent goes into wrap-up), or, for the conversation id of a supervisor leg, the
        /// supervisor leaves the call.
        /// </summary>
        public void HangUp(string id)
        {
            Locked(() =>
            {
                var leg = _legs.FirstOrDefault(l => l.ConversationId == id);
                if (leg != null)
                {
                    EndLeg(leg);
                    return;
                }

                var session = RequireSession(id);
                var now = Now;
                var answered = session.State == Connected;
                var call = new CallRecord(session.Skill, session.SessionType, (answered ? session.AcceptedSince : now) - session.InQueueSince, answered,
                    answered ? session.AgentSipAddress : null, answered ? now - session.AcceptedSince : TimeSpan.Zero,
                    session.State == Hunting ? session.AgentSipAddress : null);

                var agent = session.AgentSipAddress == null ? null : Find(session.AgentSipAddress);
                if (agent != null)
                {
                    Release(session, agent, Disconnected);
                }
                else
                {
                    SetState(session, Disconnected);
                }

                _sessions.Remove(session);
                _legs.Where(l => l.CallId == session.CallId).ToList().ForEach(EndLeg);
                _calls.Add(call);
                SyncSessions();
                SendStatistics(call);
                Route();
            });
        }

        public UccEmailState Email(string from, string skill)
        {
            return Locked(() =>
            {
                EnsureQueue(skill);
                var emailState = new UccEmailState(from, skill, Now);
                _emailStates.Add(emailState);
                var emailStates = _emailStates.ToList();
                SendTo(_dashboards, m => m.EmailStates.Sync(emailStates));

                return emailState;
            });
        }

        /// <summary>
        /// The e-mail moves on, e.g. to "Accepted" by an agent, then to "Handled".
        /// </summary>
        public void SetEmailState(Guid id, string state, string agentSipUri = null)
        {
            Locked(() =>
            {
                var emailState = _emailStates.FirstOrDefault(e => e.Id == id) ?? throw new InvalidOperationException($"No e-mail {id} at {Name}");
                emailState.SetState(state, agentSipUri ?? emailState.AgentSipUri, Now);
                Send(emailState.OnStateChanged);
            });
        }

        /// <summary>
        /// The supervisor's client answers the leg the contact centre called it on: the supervisor listens.
        /// </summary>
        public void AnswerSupervisorCall(string conversationId)
        {
            Locked(() =>
            {
                var leg = _legs.FirstOrDefault(l => l.ConversationId == conversationId) ?? throw new InvalidOperationException($"No supervisor leg {conversationId} at {Name}");
                leg.State = SupervisorCommandState.Listen;
                NotifyLeg(leg);
            });
        }

        /// <summary>
        /// The dashboard hub sends queues, calls, e-mails and statistics to this connection, and their changes from
        /// now on.
        /// </summary>
        internal void UccState(HubConnection connection)
        {
            Locked(() =>
            {
                if (!_dashboards.Contains(connection))
                {
                    _dashboards.Add(connection);
                }

                var (displayName, queues, sessions, emailStates, statistics) = (DisplayName, _queues.ToList(), _sessions.ToList(), _emailStates.ToList(), new UccStatistics(_calls));
                SendTo(new[] { connection }, m =>
                {
                    m.OnDisplayName(displayName);
                    m.Queues.Sync(queues);
                    m.Sessions.Sync(sessions);
                    m.EmailStates.Sync(emailStates);
                    m.Statistics.OnStatistics(statistics);
                });
            });
        }

        /// <summary>
        /// The call is taken from its agent, if any, and offered to the target agent.
        /// </summary>
        internal void Transfer(string callId, string targetUri)
        {
            Locked(() =>
            {
                var session = RequireSession(callId);
                var target = Require(targetUri);
                if (session.AgentSipAddress != null && Find(session.AgentSipAddress) is { } agent)
                {
                    Release(session, agent, WaitingForAgents);
                }

                Offer(session, target);
            });
        }

        /// <summary>
        /// The contact centre calls <paramref name="endpoint"/> for the agent on the skill.
        /// </summary>
        internal void Dial(string agentSipUri, string endpoint, string skill)
        {
            Locked(() =>
            {
                var agent = Require(agentSipUri);
                if (!string.IsNullOrEmpty(skill) && !agent.Skills.ContainsKey(skill))
                {
                    throw new InvalidOperationException($"{agentSipUri} has no skill {skill}");
                }

                if (agent.Session != null)
                {
                    throw new InvalidOperationException($"{agentSipUri} is in a call");
                }

                EnsureQueue(skill);
                var now = Now;
                var session = new Session(new CallStateV14 { CallId = Guid.NewGuid().ToString(), Skill = skill, CustomerSipAddress = endpoint, AgentSipAddress = agent.SipAddress, InQueueSince = now, ConnectedSince = now })
                {
                    SessionType = Outbound,
                    AgentDisplayName = agent.DisplayName,
                    AudioSessionCorrelationId = Guid.NewGuid().ToString()
                };
                agent.Change(() =>
                {
                    agent.Session = session;
                    SetState(session, Connecting);
                });
                _sessions.Add(session);
                SyncSessions();
                SendTo(RegisteredFor(agent.SipAddress), m => m.OnOutboundIntercepted(session));
            });
        }

        internal void SendWrapUpTime(HubConnection connection, string agentSipUri)
        {
            Locked(() =>
            {
                var agent = Require(agentSipUri);
                var remaining = agent.RemainingWrapUpTime;
                SendTo(new[] { connection }, m => m.WrapUp.OnWrapUp(agent.SipAddress, remaining));
            });
        }

        internal void IncreaseWrapUp(string agentSipUri, int seconds)
        {
            Locked(() =>
            {
                var agent = Require(agentSipUri);
                var ends = agent.WrapUpEnds ?? throw new InvalidOperationException($"{agentSipUri} is not in wrap-up");
                agent.WrapUpEnds = ends.AddSeconds(seconds);
                var remaining = agent.WrapUpEnds.Value - Now;
                agent.WrapUpTimer.Change(remaining, Timeout.InfiniteTimeSpan);
                SendTo(RegisteredFor(agent.SipAddress), m => m.WrapUp.OnDischarge(agent.SipAddress, remaining.TotalMilliseconds, true));
            });
        }

        internal void CancelWrapUp(string agentSipUri)
        {
            Locked(() =>
            {
                var agent = Require(agentSipUri);
                if (agent.WrapUpEnds == null)
                {
                    throw new InvalidOperationException($"{agentSipUri} is not in wrap-up");
                }

                EndWrapUp(agent);
            });
        }

        /// <summary>
        /// The contact centre will call the supervisor on a leg of its own into the agent's connected call; the
        /// leg is the supervisor's once it answers it (AnswerSupervisorCall).
        /// </summary>
        internal SupervisorCallback SupervisorInit(string supervisorUri, string callId, SupervisorClientType clientType)
        {
            return Locked(() =>
            {
                var supervisor = Find(supervisorUri);
                if (supervisor == null || !supervisor.Roles.HasFlag(UccRole.Supervisor))
                {
                    throw new InvalidOperationException($"{supervisorUri} is no supervisor of {Name}");
                }

                var session = RequireSession(callId);
                if (session.State != Connected)
                {
                    throw new InvalidOperationException($"Call {callId} is {session.State}, not connected");
                }

                var leg = new SupervisorLeg(callId, Guid.NewGuid().ToString(), supervisor.SipAddress, clientType);
                _legs.Add(leg);
                return new SupervisorCallback(leg.ConversationId);
            });
        }

        internal SupervisorCallback SupervisorState(string correlationId, string conversationId, SupervisorCommandState state)
        {
            return Locked(() =>
            {
                var leg = _legs.FirstOrDefault(l => l.CallId == correlationId && l.ConversationId == conversationId)
                    ?? throw new InvalidOperationException($"No supervisor leg {conversationId} in call {correlationId} at {Name}");
                if (state == SupervisorCommandState.Unknown)
                {
                    throw new ArgumentException("No supervisor mode", nameof(state));
                }

                leg.State = state;
                NotifyLeg(leg);
                return new SupervisorCallback(leg.ConversationId);
            });
        }

        /// <summary>
        /// The rows of the agent and of the queues of its skills go to the connection, now and whenever a call of
        /// theirs ends.
        /// </summary>
        internal void SubscribeRows(HubConnection connection, string sipUri)
        {
            Locked(() =>
            {
                var subscription = _rowSubscriptions.FirstOrDefault(s => s.Connection == connection && s.SipUri.Equals(sipUri, StringComparison.OrdinalIgnoreCase));
                if (subscription == null)
                {
                    subscription = new RowSubscription(connection, sipUri, new HashSet<Guid>());
                    _rowSubscriptions.Add(subscription);
                }

                SendRows(subscription, RowKeys(sipUri));
            });
        }

        internal void UnsubscribeRows(HubConnection connection, string sipUri)
        {
            Locked(() => _rowSubscriptions.RemoveAll(s => s.Connection == connection && s.SipUri.Equals(sipUri, StringComparison.OrdinalIgnoreCase)));
        }

        internal void SubscribeSlaSettings(HubConnection connection)
        {
            Locked(() =>
            {
                if (!_slaSubscribers.Contains(connection))
                {
                    _slaSubscribers.Add(connection);
                }

                var settings = _slaSettings;
                SendTo(new[] { connection }, m => m.Statistics.OnSlaSettings(settings));
            });
        }

        internal void UnsubscribeSlaSettings(HubConnection connection)
        {
            Locked(() => _slaSubscribers.Remove(connection));
        }

        /// <summary>
        /// Offers each waiting call, longest waiting first, to the free agent with the highest level in its skill:
        /// logged on, available, not in a call or wrap-up.
        /// </summary>
        private void Route()
        {
            foreach (var session in _sessions.Where(s => s.State == WaitingForAgents && s.Skill != null).OrderBy(s => s.InQueueSince).ToList())
            {
                var agent = _agents.Where(a => a.Active && a.Session == null && a.WrapUpEnds == null && a.PresenceState == Presence.Available && a.Skills.ContainsKey(session.Skill))
                    .OrderByDescending(a => a.Skills[session.Skill]).FirstOrDefault();
                if (agent != null)
                {
                    Offer(session, agent);
                }
            }
        }

        private void Offer(Session session, Agent agent)
        {
            session.AgentSipAddress = agent.SipAddress;
            session.AgentDisplayName = agent.DisplayName;
            session.AudioSessionCorrelationId = Guid.NewGuid().ToString();
            agent.Change(() =>
            {
                agent.Session = session;
                SetState(session, Hunting);
            });
            var (callId, correlationId, agentSipUri) = (session.CallId, session.AudioSessionCorrelationId, agent.SipAddress);
            SendTo(RegisteredFor(agent.SipAddress), m => m.OnHunt(callId, correlationId, agentSipUri));
        }

        /// <summary>
        /// The agent leaves the call, which goes on in <paramref name="state"/>; after a connected call the agent
        /// goes into wrap-up.
        /// </summary>
        private void Release(Session session, Agent agent, string state)
        {
            var wasConnected = session.State == Connected;
            agent.Change(() =>
            {
                agent.Session = null;
                SetState(session, state);
            });

            if (state == WaitingForAgents)
            {
                session.AgentSipAddress = null;
                session.AgentDisplayName = null;
            }

            if (!wasConnected)
            {
                return;
            }

            agent.CountHandled(Now - session.AcceptedSince);
            var since = Now;
            SendTo(RegisteredFor(agent.SipAddress), m => m.WrapUp.OnDialogueDisconnected(agent.SipAddress, since));

            StartWrapUp(agent);
        }

        private void StartWrapUp(Agent agent)
        {
            var duration = WrapUpTime;
            if (duration <= TimeSpan.Zero)
            {
                return;
            }

            agent.Change(() => agent.WrapUpEnds = Now + duration);
            agent.WrapUpTimer = _clock.CreateTimer(_ => Locked(() =>
            {
                // A timer that fires early waits out the rest.
                if (agent.WrapUpEnds is { } ends)
                {
                    if (ends > Now)
                    {
                        agent.WrapUpTimer?.Change(ends - Now, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        EndWrapUp(agent);
                    }
                }
            }), null, duration, Timeout.InfiniteTimeSpan);

            SendTo(RegisteredFor(agent.SipAddress), m => m.WrapUp.OnDischarge(agent.SipAddress, duration.TotalMilliseconds, false));
        }

        private void EndWrapUp(Agent agent)
        {
            agent.WrapUpTimer?.Dispose();
            agent.WrapUpTimer = null;
            agent.Change(() => agent.WrapUpEnds = null);
            var endedAt = Now;
            SendTo(RegisteredFor(agent.SipAddress), m => m.WrapUp.OnDischargeEnded(agent.SipAddress, endedAt));

            Route();
        }

        private void NotifyLeg(SupervisorLeg leg)
        {
            var state = leg.State;
            SendTo(RegisteredFor(leg.SupervisorSipUri), m => m.Supervisor.OnReceived(leg, state));
        }

        private void EndLeg(SupervisorLeg leg)
        {
            _legs.Remove(leg);
            SendTo(RegisteredFor(leg.SupervisorSipUri), m => m.Supervisor.OnEnded(leg.CallId));
        }

        private Session RequireSession(string callId)
        {
            return _sessions.FirstOrDefault(s => s.CallId == callId) ?? throw new InvalidOperationException($"No call {callId} at {Name}");
        }

        private void EnsureQueue(string skill)
        {
            if (string.IsNullOrEmpty(skill) || _queues.Any(q => q.Name.Equals(skill, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            _queues.Add(new UccQueue(skill));
            var queues = _queues.ToList();
            SendTo(_dashboards, m => m.Queues.Sync(queues));
        }

        private void SyncSessions()
        {
            var sessions = _sessions.ToList();
            SendTo(_dashboards, m => m.Sessions.Sync(sessions));
        }

        private void SetState(Session session, string state)
        {
            var changed = session.SetState(state);
            Send(() => session.OnStateChanged(changed));
        }

        private void SendStatistics(CallRecord call)
        {
            var statistics = new UccStatistics(_calls);
            SendTo(_dashboards, m => m.Statistics.OnStatistics(statistics));

            var keys = new List<(string, string)> { (call.Skill, null) };
            if ((call.AgentSipUri ?? call.MissedBy) is { } agent)
            {
                keys.Add((call.Skill, agent));
            }

            foreach (var subscription in _rowSubscriptions.ToList())
            {
                SendRows(subscription, RowKeys(subscription.SipUri).Intersect(keys));
            }
        }

        /// <summary>
        /// The queue rows of the agent's skills and the agent's own row in each.
        /// </summary>
        private IEnumerable<(string, string)> RowKeys(string sipUri)
        {
            var agent = Find(sipUri);
            return agent == null
                ? Enumerable.Empty<(string, string)>()
                : agent.Skills.Keys.SelectMany(skill => new[] { (skill, (string)null), (skill, agent.SipAddress) }).ToList();
        }

        private void SendRows(RowSubscription subscription, IEnumerable<(string, string)> keys)
        {
            var changes = keys.Select(key =>
            {
                var row = Row(key, subscription.Connection.Manager.Name);
                return new StatisticsRowChange(subscription.Sent.Add(row.Id) ? StatisticsRowChangeType.Add : StatisticsRowChangeType.Update, row);
            }).ToList();

            if (changes.Count > 0)
            {
                SendTo(new[] { subscription.Connection }, m => m.Statistics.OnRows(changes));
            }
        }

        /// <summary>
        /// A queue's row (no agent) or an agent's row in a queue, of the calls that ended: handled, missed (a queue's
        /// unanswered calls, or the calls an agent was offered and that ended before it took them), quick drops
        /// and the calls taken within the first service level.
        /// </summary>
        private StatisticsRow Row((string Skill, string Agent) key, string uccName)
        {
            bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

            var calls = _calls.Where(c => Same(c.Skill, key.Skill)).ToList();
            var personal = key.Agent != null;
            var handled = calls.Where(c => c.Answered && (!personal || Same(c.AgentSipUri, key.Agent))).ToList();
            var missed = personal ? calls.Count(c => Same(c.MissedBy, key.Agent)) : calls.Count(c => !c.Answered);
            var acceptedSla1 = handled.Count(c => c.Wait < _slaSettings.ServiceLevelThreshold1);
            if (!_rowIds.TryGetValue(key, out var id))
            {
                _rowIds[key] = id = Guid.NewGuid();
            }

            return new StatisticsRow
            {
                Id = id,
                UccName = uccName,
                QueueName = key.Skill,
                InteractionType = InteractionType.AudioQueue,
                AgentSipUri = key.Agent,
                DialoguesHandled = handled.Count,
                DialoguesMissed = missed,
                DialoguesQuickDropped = personal ? null : calls.Count(c => !c.Answered && c.Wait < _slaSettings.QuickDropThreshold),
                DialoguesAcceptedSla1 = acceptedSla1,
                ServiceLevelAgreementPercentage = handled.Count + missed == 0 ? null : acceptedSla1 * 100 / (handled.Count + missed),
                AverageHandlingTime = handled.Count == 0 ? null : TimeSpan.FromSeconds(handled.Average(c => c.Handling.TotalSeconds)),
                ActiveTime = personal ? Find(key.Agent)?.ActiveTime ?? TimeSpan.Zero : TimeSpan.Zero
            };
        }

        private sealed record RowSubscription(HubConnection Connection, string SipUri, HashSet<Guid> Sent);
    }

    /// <summary>
    /// A supervisor's leg into an agent's call (CallId): its own conversation and the supervisor's mode.
    /// </summary>
    public sealed class SupervisorLeg
    {
        internal SupervisorLeg(string callId, string conversationId, string supervisorSipUri, SupervisorClientType clientType)
        {
            CallId = callId;
            ConversationId = conversationId;
            SupervisorSipUri = supervisorSipUri;
            ClientType = clientType;
        }

        public string CallId { get; }

        public string ConversationId { get; }

        public string SupervisorSipUri { get; }

        public SupervisorClientType ClientType { get; }

        public SupervisorCommandState State { get; internal set; } = SupervisorCommandState.Unknown;
    }
}
