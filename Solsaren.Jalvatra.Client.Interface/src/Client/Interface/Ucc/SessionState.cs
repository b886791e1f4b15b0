namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The state of a call session; the contact centre sends it as text. A text that names no
    /// member (e.g. "Disconnected", a call that is gone) is UnInitialized.
    /// </summary>
    public enum SessionState
    {
        UnInitialized,

        /// <summary>
        /// In the queue of its skill.
        /// </summary>
        WaitingForAgents,

        /// <summary>
        /// Offered to an agent.
        /// </summary>
        Hunting,

        /// <summary>
        /// Dialled out, not answered yet.
        /// </summary>
        Connecting,

        Connected
    }
}
