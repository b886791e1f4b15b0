// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.SortingState.
namespace Telerik.Windows.Controls
{
    /// <summary>
    /// How a grid column is sorted.
    /// </summary>
    public enum SortingState
    {
        None,
        Ascending,
        Descending
    }
}
