namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// What a hub connection's keep-alive watch reports: Suspected (late), then Cleared (it came in
    /// after all) or TimedOut, then Recovered or Failed. Each reader names the same reports in its
    /// own words, so those names are the same values; no reader tests two names of one value.
    /// </summary>
    public enum HubConnectionTimedOutState
    {
        Unknown,
        Suspected,

        /// <summary>
        /// The connection was lost.
        /// </summary>
        TimedOut,
        Disconnected = TimedOut,
        CallHub = TimedOut,
        Agent = TimedOut,
        ClientSignalRHubConnectionTimedOut = TimedOut,
        Called = TimedOut,

        /// <summary>
        /// The connection was lost and could not be made again.
        /// </summary>
        Failed,
        StatisticsHub = Failed,
        All = Failed,
        AgentSignalRHubConnectionTimedOut = Failed,
        Closed = Failed,
        Disconnecting = Failed,

        /// <summary>
        /// The lost connection was made again.
        /// </summary>
        Recovered,
        Reconnected = Recovered,
        SpecializedCallHub = Recovered,
        Dashboard = Recovered,
        ClientSignalRConnectionBack = Recovered,
        Reconnection = Recovered,
        Timedout = Recovered,
        NotReceivedConnectionState = Recovered,

        /// <summary>
        /// A suspected loss that did not happen.
        /// </summary>
        Cleared,
        Connected = Cleared,
        SpecializedStatisticsHub = Cleared,
        None = Cleared,
        AgentSignalRConnectionBack = Cleared,
        Recovering = Cleared,
        Error = Cleared,

        /// <summary>
        /// A command sent over the hub failed.
        /// </summary>
        CommandError
    }
}
