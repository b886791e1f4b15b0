namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// The dialogues the call statistics show. The single kinds carry the names of
    /// <see cref="DialogueValue"/>.
    /// </summary>
    public enum DialogueFilter
    {
        None,
        All,
        Inbound,
        Outbound,
        Direct,
        InboundOutbound,
        InboundDirect,
        OutboundDirect
    }
}
