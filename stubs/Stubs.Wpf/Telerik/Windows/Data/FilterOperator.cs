// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Data.FilterOperator.
namespace Telerik.Windows.Data
{
    /// <summary>
    /// How a column filter compares a cell value with the filter value.
    /// </summary>
    public enum FilterOperator
    {
        /// <summary>The cell text holds the filter text, in any case.</summary>
        Contains
    }
}
