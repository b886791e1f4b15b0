namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// A property of an agent that changed (AgentPropertyEventArgs). A member that reports an
    /// IAgent property bears that property's name, so the models that copy the changed property by
    /// name find it.
    /// </summary>
    public enum AgentProperty
    {
        PresenceState,
        LastPresenceChange,
        ActivityToken,
        SystemActivityToken,
        ReasonCode,
        LastReasonCodeChange,
        Skills,

        /// <summary>
        /// The agent's state on the contact centre (formal, active).
        /// </summary>
        State,

        /// <summary>
        /// The agent's call changed.
        /// </summary>
        CallState
    }
}
