/*
 * The three kinds of change a StatisticsRowChange can report for a row.
 */
namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public enum StatisticsRowChangeType
    {
        Add,
        Update,
        Remove
    }
}
