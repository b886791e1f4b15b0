namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// The kind of a call in the agent's call history, and the tabs the call history is filtered by,
    /// in the order the tabs are shown.
    /// </summary>
    public enum CallHistoryType
    {
        /// <summary>
        /// A call offered to the agent, which the agent took.
        /// </summary>
        Incoming,

        /// <summary>
        /// A call the agent dialled.
        /// </summary>
        Outgoing,

        /// <summary>
        /// A call offered to the agent, which left the agent or ended before the agent took it.
        /// </summary>
        Missed
    }
}
