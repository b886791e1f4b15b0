// Stand-in for an agent record of the contact-centre (UCC) hub adapter: one agent of a stand-in contact centre
// (ContactCentre), shared by every hub connection to it. The centre changes it (logon, presence, reason code,
// calls, wrap-up) and it tells its listeners which properties changed.
using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class Agent : IAgent
    {
        private readonly ContactCentre _centre;
        private Presence _csPresence = Presence.Offline;
        private Presence? _presenceSet;
        private string _clientActivityToken = string.Empty;
        private TimeSpan _activeBefore;
        private TimeSpan _handlingTotal;

        internal Agent(ContactCentre centre, string sipAddress, string displayName, UccRole roles, IDictionary<string, int> skills)
        {
            _centre = centre;
            SipAddress = sipAddress;
            DisplayName = displayName;
            Roles = roles;
            Skills = new Dictionary<string, int>(skills ?? new Dictionary<string, int>(), StringComparer.OrdinalIgnoreCase);
            // An informal agent has no formal state to start: it is always active.
            Active = !Formal;
            ActiveSince = Active ? centre.Now : null;
        }

        public event EventHandler<AgentPropertyEventArgs> AgentInformationChanged;

        public string DisplayName { get; internal set; }

        public string SipAddress { get; }

        /// <summary>
        /// In a connected call the agent is in a call; else the presence a supervisor or a reason code set,
        /// else the presence of the agent's own client.
        /// </summary>
        public Presence PresenceState => Session?.State == ContactCentre.Connected ? Presence.InACall : _presenceSet ?? _csPresence;

        public Presence CsPresenceState => _csPresence;

        public DateTime LastPresenceChange { get; private set; }

        public string ActivityToken => SystemActivityToken ?? _clientActivityToken;

        public string ReasonCode { get; private set; } = string.Empty;

        public DateTime LastReasonCodeChange { get; private set; }

        public Dictionary<string, int> Skills { get; }

        public int AvarageHandlingTime => TotalCallsToday == 0 ? 0 : (int)(_handlingTotal.TotalSeconds / TotalCallsToday);

        public int RemainingWrapUpTime => WrapUpEnds is { } ends ? (int)Math.Ceiling(Math.Max(0, (ends - _centre.Now).TotalSeconds)) : 0;

        public int TotalCallsToday { get; private set; }

        public bool MaxChats => false;

        public string DeviceType => string.Empty;

        /// <summary>
        /// The agent's roles on the contact centre.
        /// </summary>
        public UccRole Roles { get; }

        /// <summary>
        /// The agent has a formal role, so it logs on and off.
        /// </summary>
        public bool Formal => Roles.HasFlag(UccRole.Formal);

        /// <summary>
        /// The agent is logged on (started).
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        /// How long the agent has been logged on today.
        /// </summary>
        public TimeSpan ActiveTime => _activeBefore + (ActiveSince is { } since ? _centre.Now - since : TimeSpan.Zero);

        /// <summary>
        /// The call offered to or taken by the agent.
        /// </summary>
        public Session Session { get; internal set; }

        internal DateTime? ActiveSince { get; private set; }

        internal DateTime? WrapUpEnds { get; set; }

        internal System.Threading.ITimer WrapUpTimer { get; set; }

        internal string ActiveEndpoint { get; set; }

        /// <summary>
        /// The token the contact centre sets itself: in a call, then in wrap-up (discharge).
        /// </summary>
        internal string SystemActivityToken => WrapUpEnds != null ? "discharge" : Session?.State == ContactCentre.Connected ? "on-the-phone" : null;

        internal void SetActive(bool active)
        {
            if (!active && ActiveSince is { } since)
            {
                _activeBefore += _centre.Now - since;
            }

            ActiveSince = active ? ActiveSince ?? _centre.Now : null;
            Active = active;
        }

        /// <summary>
        /// What the agent's own client reports; a token the contact centre set itself is not taken as the client's.
        /// </summary>
        internal void SetClientPresence(Presence presence, string activityToken)
        {
            _csPresence = presence;
            if (activityToken != SystemActivityToken)
            {
                _clientActivityToken = activityToken ?? string.Empty;
            }
        }

        /// <summary>
        /// A presence set for the agent (null: follow the client again) and the reason code that goes with it.
        /// </summary>
        internal void SetPresence(Presence? presence, string reasonCode)
        {
            _presenceSet = presence;
            ReasonCode = reasonCode;
        }

        internal void CountHandled(TimeSpan handling)
        {
            TotalCallsToday++;
            _handlingTotal += handling;
        }

        /// <summary>
        /// Runs a change and tells the listeners which properties it changed.
        /// </summary>
        internal void Change(Action change)
        {
            var before = (PresenceState, ActivityToken, SystemActivityToken, ReasonCode, Active, CallState: Session?.State);
            change();
            var after = (PresenceState, ActivityToken, SystemActivityToken, ReasonCode, Active, CallState: Session?.State);

            var changed = new List<AgentProperty>();
            if (before.PresenceState != after.PresenceState)
            {
                LastPresenceChange = _centre.Now;
                changed.Add(AgentProperty.PresenceState);
                changed.Add(AgentProperty.LastPresenceChange);
            }

            if (before.ActivityToken != after.ActivityToken)
            {
                changed.Add(AgentProperty.ActivityToken);
            }

            if (before.SystemActivityToken != after.SystemActivityToken)
            {
                changed.Add(AgentProperty.SystemActivityToken);
            }

            if (before.ReasonCode != after.ReasonCode)
            {
                LastReasonCodeChange = _centre.Now;
                changed.Add(AgentProperty.ReasonCode);
                changed.Add(AgentProperty.LastReasonCodeChange);
            }

            if (before.Active != after.Active)
            {
                changed.Add(AgentProperty.State);
            }

            if (before.CallState != after.CallState)
            {
                changed.Add(AgentProperty.CallState);
            }

            if (changed.Count > 0)
            {
                _centre.Send(() => AgentInformationChanged?.Invoke(this, new AgentPropertyEventArgs(changed)));
            }
        }
    }
}
