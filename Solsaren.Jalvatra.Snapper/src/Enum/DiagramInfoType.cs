namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// How a diagram's value is shown: as a number, a percentage or a time.
    /// </summary>
    public enum DiagramInfoType
    {
        Number,
        Percentage,
        Time
    }
}
