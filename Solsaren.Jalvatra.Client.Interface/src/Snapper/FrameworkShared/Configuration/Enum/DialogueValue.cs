namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// A kind of dialogue; the "DialogueFilter" setting stores the shown kinds as names joined by
    /// ";", which the call statistics read back by these names.
    /// </summary>
    public enum DialogueValue
    {
        Inbound,
        Outbound,
        Direct
    }
}
