// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Data.ISortDescriptor.
namespace Telerik.Windows.Data
{
    /// <summary>
    /// One sort applied to a grid's rows.
    /// </summary>
    public interface ISortDescriptor
    {
    }
}
