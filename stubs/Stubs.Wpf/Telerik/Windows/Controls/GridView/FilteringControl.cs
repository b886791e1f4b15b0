// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.GridView.FilteringControl.
using System.Windows.Controls;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The control that filters a grid column. Prepared for a column, its DataContext is that column's
    /// <see cref="FilteringViewModel"/>; what is ticked or typed there filters the grid's rows at once.
    /// </summary>
    public class FilteringControl : Control
    {
        protected GridViewColumn Column { get; private set; }

        public virtual void Prepare(GridViewColumn columnToPrepare)
        {
            Column = columnToPrepare;

            // A column in no grid has no rows to filter.
            DataContext = columnToPrepare?.DataControl?.PrepareFilter(columnToPrepare);
        }

        /// <summary>
        /// Shows every row again: nothing ticked, no value.
        /// </summary>
        protected virtual void OnClearFilter()
        {
            (DataContext as FilteringViewModel)?.Clear();
        }
    }
}
