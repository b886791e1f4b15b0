namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// The panel open above the advanced statistics (V8): none (the statistics), the filter or the sort.
    /// </summary>
    public enum AdvStatisticsTabTypeV8
    {
        Statistics,
        Filter,
        Sort
    }
}
