namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// What a PipelineMessage asks of the running Snapper.
    /// </summary>
    public enum PipelineMessageType
    {
        /// <summary>
        /// A protocol link to call; the arguments hold the link as the command line gave it.
        /// </summary>
        Call
    }
}
