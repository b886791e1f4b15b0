namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// The kind of a statistics row: a queue's row, an agent's personal row, or a plain statistics row.
    /// </summary>
    public enum RowType
    {
        Statistic,
        Queue,
        Personal
    }
}
