// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.GridView.ColumnSortDescriptor.
using System.ComponentModel;
using Telerik.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Sorts a grid's rows by the values of one of its columns.
    /// </summary>
    public class ColumnSortDescriptor : ISortDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }
}
