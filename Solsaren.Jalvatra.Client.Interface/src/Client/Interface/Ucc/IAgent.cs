using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// An agent of a contact centre. PresenceState is the presence the contact centre keeps,
    /// CsPresenceState the one of the agent's communication client. AgentInformationChanged names
    /// the properties that changed; each AgentProperty bears the name of the property it reports.
    /// </summary>
    public interface IAgent
    {
        event EventHandler<AgentPropertyEventArgs> AgentInformationChanged;

        string DisplayName { get; }

        string SipAddress { get; }

        Presence PresenceState { get; }

        Presence CsPresenceState { get; }

        DateTime LastPresenceChange { get; }

        string ActivityToken { get; }

        string ReasonCode { get; }

        DateTime LastReasonCodeChange { get; }

        /// <summary>
        /// Skill name and level.
        /// </summary>
        Dictionary<string, int> Skills { get; }

        int AvarageHandlingTime { get; }

        int RemainingWrapUpTime { get; }

        int TotalCallsToday { get; }

        bool MaxChats { get; }

        /// <summary>
        /// "mobile" for an agent on a mobile device.
        /// </summary>
        string DeviceType { get; }
    }
}
