/*
 * Holds the bindable display state of one call or session row: contact and agent names, skill,
 * call state, start timestamps and a running duration. Setting Contact, Agent or IAgent detaches
 * the handler from the previous object and attaches it to the new one, so name and status changes
 * from those objects flow into the bindable properties. Agent status has two sources: the agent
 * contact's Status, and StatusConverter applied to the IAgent. Whichever of them fires last sets
 * the value. An outside timer must call TimerOnTick repeatedly; each call picks a start timestamp
 * by State and recomputes Duration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.Converter;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Helpers;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;
using IAgent = Solsaren.Jalvatra.Client.Interface.Ucc.IAgent;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class CallInfoViewModel : ObservableRecipient
    {
        private string _callId;
        private IContact _contact;
        private string _contactDisplayName;
        private string _agentDisplayName;
        private IContact _agent;
        private IAgent _iAgent;
        private string _uccName;
        private string _skill;
        private bool _isExpanded;
        private CallState _state;
        private ExtendedModalityType _type;
        private string _lastAgent;
        private List<string> _huntList;
        private DateTimeOffset _inQueueSince;
        private DateTimeOffset _inConversationSince;
        private DateTimeOffset _inQualityMonitorSince;
        private TimeSpan _duration;
        private bool _showAgentUccPresence;
        /// <summary>
        /// Skill name that the Skill setter refuses. The comparison ignores case under the current
        /// culture.
        /// </summary>
        private readonly string _qmSkill = "qualitymonitor";
        private bool _isSupervisor;
        private Status _agentStatus;
        private bool _isCallSession;
        private bool _waitingQueueNotificationSend;

        /// <summary>
        /// IsCallSession is set only by the Type setter, so it stays false until Type is assigned,
        /// even though Type already starts as Unknown.
        /// </summary>
        public CallInfoViewModel()
        {
            _duration = TimeSpan.Zero;
            _type = ExtendedModalityType.Unknown;
        }

        public IContact Contact
        {
            get { return _contact; }
            // The handler is removed from the old contact before the field is replaced, so a
            // replaced contact can no longer push its DisplayName here. Null is accepted and
            // leaves no subscription.
            set
            {
                if (_contact != null)
                {
                    _contact.PropertyChanged -= OnContactPropertyChanged;
                }

                _contact = value;

                if (_contact != null)
                {
                    _contact.PropertyChanged += OnContactPropertyChanged;
                }

                OnPropertyChanged(nameof(Contact));
            }
        }

        public string ContactDisplayName
        {
            get { return _contactDisplayName; }
            set
            {
                var displayName = value;

                // Null or empty names are ignored and raise no notification, so a late empty name
                // cannot blank out a name already shown.
                if (string.IsNullOrEmpty(displayName))
                {
                    return;
                }

                // The SIP address part is stripped before the name is stored and announced.
                _contactDisplayName = ContactHelper.StripSipAddress(displayName);

                OnPropertyChanged(nameof(ContactDisplayName));
            }
        }

        public string AgentDisplayName
        {
            get { return _agentDisplayName; }
            set
            {
                var displayName = value;

                if (string.IsNullOrEmpty(displayName))
                {
                    return;
                }

                // Same rule as ContactDisplayName: empty input is ignored, and other input is
                // stripped by ContactHelper.
                _agentDisplayName = ContactHelper.StripSipAddress(displayName);

                OnPropertyChanged(nameof(AgentDisplayName));
            }
        }

        public IContact Agent
        {
            get { return _agent; }
            set
            {
                if (_agent != null)
                {
                    _agent.PropertyChanged -= OnAgentPropertyChanged;
                }

                _agent = value;

                if (_agent != null)
                {
                    _agent.PropertyChanged += OnAgentPropertyChanged;
                    // LastAgent records the friendly URI of each non-null agent that is assigned.
                    // Setting Agent to null keeps the previous LastAgent.
                    LastAgent = _agent.SipUri.FriendlyUri;
                }
                OnPropertyChanged(nameof(Agent));
            }
        }

        public IAgent IAgent
        {
            get { return _iAgent; }
            // Unlike the other setters, this one raises no PropertyChanged. Its only effect is
            // moving the AgentInformationChanged subscription from the old agent to the new one.
            set
            {
                if (_iAgent != null)
                {
                    _iAgent.AgentInformationChanged -= OnAgentInformationChanged;
                }

                _iAgent = value;

                if (_iAgent != null)
                {
                    _iAgent.AgentInformationChanged += OnAgentInformationChanged;
                }
            }
        }

        public Status AgentStatus
        {
            get { return _agentStatus; }
            set
            {
                _agentStatus = value;

                OnPropertyChanged(nameof(AgentStatus));
            }
        }

        public string UccName
        {
            get { return _uccName; }
            set
            {
                _uccName = value;
                OnPropertyChanged(nameof(UccName));
            }
        }

        public string Skill
        {
            get { return _skill; }
            set
            {
                // Null, empty and quality-monitor skills are dropped without notification. For
                // example, "QualityMonitor" leaves the last real skill in place.
                if (!string.IsNullOrEmpty(value) && !value.Equals(_qmSkill, StringComparison.CurrentCultureIgnoreCase))
                {
                    _skill = value;
                    OnPropertyChanged(nameof(Skill));
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public CallState State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public ExtendedModalityType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));

                // Email and Workitem are not call sessions. Every other type, Unknown included,
                // sets IsCallSession to true, and that notification comes after the one for Type.
                if (_type is ExtendedModalityType.Email or ExtendedModalityType.Workitem)
                {
                    IsCallSession = false;
                }
                else
                {
                    IsCallSession = true;
                }
            }
        }

        public bool IsCallSession
        {
            get { return _isCallSession; }
            set
            {
                _isCallSession = value;
                OnPropertyChanged(nameof(IsCallSession));
            }
        }

        public string LastAgent
        {
            get { return _lastAgent; }
            set
            {
                _lastAgent = value;
                OnPropertyChanged(nameof(LastAgent));
            }
        }

        public List<string> HuntList
        {
            get { return _huntList; }
            set
            {
                _huntList = value;
                OnPropertyChanged(nameof(HuntList));
            }
        }

        public DateTimeOffset InQueueSince
        {
            get { return _inQueueSince; }
            set
            {
                _inQueueSince = value;
                OnPropertyChanged(nameof(InQueueSince));
            }
        }

        public DateTimeOffset InConversationSince
        {
            get { return _inConversationSince; }
            set
            {
                _inConversationSince = value;
                OnPropertyChanged(nameof(InConversationSince));
            }
        }

        public DateTimeOffset InQualityMonitorSince
        {
            get { return _inQualityMonitorSince; }
            set
            {
                _inQualityMonitorSince = value;
                OnPropertyChanged(nameof(InQualityMonitorSince));
            }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        public string CallId
        {
            get { return _callId; }
            set
            {
                _callId = value;
                OnPropertyChanged(nameof(CallId));
            }
        }

        public ISession Session { get; set; }

        public bool ShowAgentUccPresence
        {
            get { return _showAgentUccPresence; }
            set
            {
                // An unchanged value returns early, so status is not recomputed and no event is
                // raised.
                if (_showAgentUccPresence == value)
                {
                    return;
                }

                _showAgentUccPresence = value;

                // AgentStatus is recomputed with the new flag. Without an IAgent it keeps its
                // current value until the next agent event.
                if (IAgent != null)
                {
                    AgentStatus = StatusConverter.GetStatus(IAgent, _showAgentUccPresence);
                }

                OnPropertyChanged(nameof(ShowAgentUccPresence));
            }
        }

        public bool IsSupervisor
        {
            get { return _isSupervisor; }
            set
            {
                if (_isSupervisor == value)
                {
                    return;
                }

                _isSupervisor = value;

                OnPropertyChanged(nameof(IsSupervisor));
            }
        }

        public bool WaitingQueueNotificationSend
        {
            get { return _waitingQueueNotificationSend; }
            set
            {
                _waitingQueueNotificationSend = value;
                OnPropertyChanged(nameof(WaitingQueueNotificationSend));
            }
        }

        /// <summary>
        /// Recomputes Duration from the start timestamp that matches the current State. The method
        /// does not schedule itself, so the caller's timer decides how often it runs.
        /// </summary>
        internal void TimerOnTick()
        {
            switch (State)
            {
                case CallState.Incomming:
                case CallState.IVR:
                case CallState.Hunting:
                case CallState.WaitingForAgents:
                case CallState.None:
                    // Elapsed time is counted in whole Unix seconds, so fractions are dropped. For
                    // example, InQueueSince at 10:00:00.900 and now at 10:02:30.100 give 150
                    // seconds, which is 00:02:30.
                    var querySpan = TimeSpan.FromSeconds(DateTimeOffset.Now.ToUnixTimeSeconds() - InQueueSince.ToUnixTimeSeconds());

                    // Spans under one day are used directly. A span of a day or more, such as one
                    // measured from a never-set default timestamp, is not trusted; Duration
                    // instead moves forward by one second from its current value, which matches
                    // real time only if ticks come once a second.
                    Duration = querySpan.Days == 0 ? querySpan : Duration.Add(TimeSpan.FromSeconds(1));
                    break;
                // OnHold shares InConversationSince with Connected, so putting a call on hold does
                // not restart the displayed duration.
                case CallState.OnHold:
                case CallState.Connected:
                    var conversationSpan = TimeSpan.FromSeconds(DateTimeOffset.Now.ToUnixTimeSeconds() - InConversationSince.ToUnixTimeSeconds());

                    Duration = conversationSpan.Days == 0 ? conversationSpan : Duration.Add(TimeSpan.FromSeconds(1));
                    break;
                // Quality monitoring is timed from its own start timestamp and follows the same
                // one-day rule.
                case CallState.QualityMonitor:
                    var qmSpan = TimeSpan.FromSeconds(DateTimeOffset.Now.ToUnixTimeSeconds() - InQualityMonitorSince.ToUnixTimeSeconds());

                    Duration = qmSpan.Days == 0 ? qmSpan : Duration.Add(TimeSpan.FromSeconds(1));
                    break;
                // Every CallState value the timer can meet must appear in a case above; any other
                // value throws on the next tick.
                default:
                    throw new ArgumentOutOfRangeException(nameof(State), State, null);
            }
        }

        /// <summary>
        /// Only the first DisplayName change is taken. The handler then unsubscribes itself, so
        /// later renames are ignored unless Contact is assigned again.
        /// </summary>
        private void OnContactPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DisplayName"))
            {
                ContactDisplayName = _contact.DisplayName;
                _contact.PropertyChanged -= OnContactPropertyChanged;
            }
        }

        private void OnAgentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DisplayName"))
            {
                // The handler stays subscribed, as it also carries the Status changes.
                AgentDisplayName = _agent.DisplayName;
            }
            else if (e.PropertyName.Equals("Status"))
            {
                // The contact's Status is copied as is, without StatusConverter, so
                // ShowAgentUccPresence has no effect on this path.
                AgentStatus = _agent.Status;
            }
        }

        private void OnAgentInformationChanged(object sender, AgentPropertyEventArgs e)
        {
            // Only presence-state or call-state changes affect the shown status; all other agent
            // property changes are ignored.
            if (!e.AgentProperties.Contains(AgentProperty.PresenceState) && !e.AgentProperties.Contains(AgentProperty.CallState))
            {
                return;
            }

            // The status is read from the agent that raised the event, not from the _iAgent field.
            var agent = (IAgent)sender;

            AgentStatus = StatusConverter.GetStatus(agent, _showAgentUccPresence);
        }
    }
}
