/*
 * Wraps an agent object in a view model that raises a property-change notification whenever one of
 * its values is assigned. The constructor takes a snapshot of the wrapped agent's values into
 * backing fields. InitAsync subscribes to the agent's AgentInformationChanged event and
 * UninitAsync removes that subscription. Each event lists changed properties; each is re-read from
 * the wrapped agent by reflection and written through the same-named setter here, which raises the
 * notification.
 */
using System.Collections.Generic;
using System.Reflection;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using System;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.GUI.Models
{
    public class AgentBase : NotifyPropertyChangedBase, Solsaren.Jalvatra.Client.GUI.Interface.IAgent
    {
        /// <summary>
        /// The wrapped agent: the source of the constructor snapshot, the event subscription and
        /// every reflective read in SetProperty.
        /// </summary>
        private readonly IAgent _adapterAgent;

        #region Properties

        private string _displayName;
        private SipUri _sipUri;
        private Presence _presence;
        private DateTime _lastPresenceChange;
        private int _avarageHandlingTime;
        private string _activityToken;
        private Dictionary<string, int> _skills;
        private string _reasonCode;
        private DateTime _lastReasonCodeChange;
        private int _remainingWrapUpTime;
        private int _totalCallsToday;
        private bool _maxChats;

        #endregion

        public IAgent InnerObject => _adapterAgent;

        /// <summary>
        /// Every setter in this class raises its notification on each assignment, even when the new
        /// value equals the old one.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                NotifyPropertyChanged(nameof(DisplayName));
            }
        }

        public SipUri SipUri
        {
            get => _sipUri;
            set
            {
                _sipUri = value;
                NotifyPropertyChanged(nameof(SipUri));
            }
        }

        public Presence PresenceState
        {
            get => _presence;
            set
            {
                _presence = value;
                NotifyPropertyChanged(nameof(PresenceState));
            }
        }

        public DateTime LastPresenceChange
        {
            get => _lastPresenceChange;
            set
            {
                _lastPresenceChange = value;
                NotifyPropertyChanged(nameof(LastPresenceChange));
            }
        }

        public int AvarageHandlingTime
        {
            get => _avarageHandlingTime;
            set
            {
                _avarageHandlingTime = value;
                NotifyPropertyChanged(nameof(AvarageHandlingTime));
            }
        }

        public string ActivityToken
        {
            get => _activityToken;
            set
            {
                _activityToken = value;
                NotifyPropertyChanged(nameof(ActivityToken));
            }
        }

        public Dictionary<string, int> Skills
        {
            get => _skills;
            set
            {
                _skills = value;
                NotifyPropertyChanged(nameof(Skills));
            }
        }

        public string ReasonCode
        {
            get => _reasonCode;
            set
            {
                _reasonCode = value;
                NotifyPropertyChanged(nameof(ReasonCode));
            }
        }
        public DateTime LastReasonCodeChange
        {
            get => _lastReasonCodeChange;
            set
            {
                _lastReasonCodeChange = value;
                NotifyPropertyChanged(nameof(LastReasonCodeChange));
            }
        }

        public int RemainingWrapUpTime
        {
            get => _remainingWrapUpTime;
            set
            {
                _remainingWrapUpTime = value;
                NotifyPropertyChanged(nameof(RemainingWrapUpTime));
            }
        }

        public int TotalCallsToday
        {
            get => _totalCallsToday;
            set
            {
                _totalCallsToday = value;
                NotifyPropertyChanged(nameof(TotalCallsToday));
            }
        }

        public bool MaxChats
        {
            get => _maxChats;
            set
            {
                _maxChats = value;
                NotifyPropertyChanged(nameof(MaxChats));
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so no notifications fire during construction. A
        /// null agent throws NullReferenceException at the first member read.
        /// </summary>
        public AgentBase(IAgent agent)
        {
            _adapterAgent = agent;
            _displayName = _adapterAgent.DisplayName;
            // The only value that is converted rather than copied as-is; the address string
            // becomes a SipUri.
            _sipUri = ContactHelper.StringToSip(_adapterAgent.SipAddress);
            _presence = _adapterAgent.PresenceState;
            _lastPresenceChange = _adapterAgent.LastPresenceChange;
            _avarageHandlingTime = _adapterAgent.AvarageHandlingTime;
            _activityToken = _adapterAgent.ActivityToken;
            _skills = _adapterAgent.Skills;
            _reasonCode = _adapterAgent.ReasonCode;
            _lastReasonCodeChange = _adapterAgent.LastReasonCodeChange;
            _remainingWrapUpTime = _adapterAgent.RemainingWrapUpTime;
            _totalCallsToday = _adapterAgent.TotalCallsToday;
            _maxChats = _adapterAgent.MaxChats;
        }

        /// <summary>
        /// The method is async but contains no await, so the subscription happens synchronously.
        /// Calling it twice attaches the handler twice, and each change is then applied twice.
        /// </summary>
        public virtual async Task InitAsync() => ((IAgent)InnerObject).AgentInformationChanged += OnAgentInformationChanged;

        /// <summary>
        /// Removes one subscription. Without it, the agent's event keeps a reference to this view
        /// model and keeps updating it.
        /// </summary>
        public virtual async Task UninitAsync() => ((IAgent)InnerObject).AgentInformationChanged -= OnAgentInformationChanged;

        #region Private methods

        private void OnAgentInformationChanged(object sender, AgentPropertyEventArgs args)
        {
            // A null argument or a null property list is ignored.
            if (args?.AgentProperties == null) return;

            foreach (var agentProperty in args.AgentProperties)
            {
                // Each property gets its own try block, so one failed assignment does not stop the
                // remaining properties from updating.
                try
                {
                    SetProperty(agentProperty);
                }
                catch (Exception)
                {
                    //avoid exceptions from read-only properties in our view model
                }
            }
        }

        private void SetProperty(AgentProperty prop)
        {
            // Both lookups use the enum value's name. For example, a value named ReasonCode reads
            // IAgent.ReasonCode and writes AgentBase.ReasonCode.
            var adapterPropInfo = typeof(IAgent).GetProperty(prop.ToString());
            var uiPropInfo = typeof(AgentBase).GetProperty(prop.ToString());
            var value = adapterPropInfo?.GetValue(_adapterAgent, null);
            // A null result ends the update. This happens when the adapter has no property of that
            // name or the property returns null, so events can never clear a value to null.
            if (value == null) return;

            // Writing through the public setter raises the change notification. A missing
            // view-model property is skipped, while a type mismatch throws, and the caller's catch
            // absorbs it.
            uiPropInfo?.SetValue(this, value);
        }

        #endregion
    }
}
