// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.GridViewColumn.
// Built on the plain WPF list-view column, so Header, CellTemplate, DisplayMemberBinding and Width are WPF's own.
using System;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A column of a <see cref="RadGridView"/>. It is sorted by the property its
    /// DisplayMemberBinding shows.
    /// </summary>
    public class GridViewColumn : System.Windows.Controls.GridViewColumn
    {
        private SortingState _sortingState;

        /// <summary>
        /// The grid the column is in; null while it is in none.
        /// </summary>
        public GridViewDataControl DataControl { get; internal set; }

        /// <summary>
        /// How the grid's rows are sorted by this column; the grid sets it from its sort descriptors.
        /// </summary>
        public SortingState SortingState
        {
            get => _sortingState;
            internal set
            {
                if (_sortingState == value)
                {
                    return;
                }

                var oldValue = _sortingState;
                _sortingState = value;
                SortingStateChanged?.Invoke(this, new RadRoutedPropertyChangedEventArgs<SortingState>(oldValue, value));
            }
        }

        public event EventHandler<RadRoutedPropertyChangedEventArgs<SortingState>> SortingStateChanged;

        /// <summary>
        /// The property path the column shows, which is also the one it sorts and filters by.
        /// </summary>
        internal string MemberPath => (DisplayMemberBinding as Binding)?.Path?.Path;

        /// <summary>
        /// The value the column shows for a row: its member path followed property by property.
        /// </summary>
        internal object ValueOf(object item)
        {
            var path = MemberPath;
            if (string.IsNullOrEmpty(path))
            {
                return item;
            }

            var value = item;
            foreach (var name in path.Split('.'))
            {
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            }

            return value;
        }
    }
}
