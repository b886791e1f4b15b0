namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The kind of queue a statistics row counts.
    /// </summary>
    public enum InteractionType
    {
        ChatQueue,
        EmailQueue,

        /// <summary>
        /// A queue of calls.
        /// </summary>
        AudioQueue
    }
}
