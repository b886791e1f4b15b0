namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// The queue time the call statistics show, stored by name under "StatisticsWaitTime".
    /// </summary>
    public enum WaitTimeOption
    {
        Longest,
        Average
    }
}
