// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.GridView.GridViewDataControl,
// on the plain WPF ListView with a GridView: rows from ItemsSource, its columns, sorting and column filters.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A grid of rows and columns. The rows are sorted by <see cref="SortDescriptors"/> (a click on a
    /// column header sorts by that column: ascending, descending, unsorted) ahead of any sorting the
    /// rows' own view has, and filtered by the column filters its filtering controls set.
    /// </summary>
    public class GridViewDataControl : ListView
    {
        private readonly System.Windows.Controls.GridView _view = new();
        private readonly List<SortDescription> _appliedSorts = new();
        private readonly Dictionary<GridViewColumn, FilteringViewModel> _filters = new();
        private bool _filterApplied;
        private Predicate<object> _viewFilter;

        public GridViewDataControl()
        {
            View = _view;
            _view.Columns.CollectionChanged += OnColumnsChanged;

            SortDescriptors = new SortDescriptorCollection();
            SortDescriptors.CollectionChanged += (sender, args) => ApplySort();

            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick));
        }

        public GridViewColumnCollection Columns => _view.Columns;

        public SortDescriptorCollection SortDescriptors { get; }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // The sorts and the filter were set on the old rows' view; the new one gets them afresh.
            _appliedSorts.Clear();
            _filterApplied = false;
            ApplySort();
            ApplyFilter();
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var column in e.OldItems?.OfType<GridViewColumn>() ?? Enumerable.Empty<GridViewColumn>())
            {
                column.DataControl = null;
                column.SortingState = SortingState.None;
            }

            // A Reset (Clear) carries no old items, so the filters are checked against what is left.
            foreach (var column in _filters.Keys.Where(c => !Columns.Contains(c)).ToList())
            {
                _filters[column].Detach();
                _filters.Remove(column);
            }

            foreach (var column in Columns.OfType<GridViewColumn>())
            {
                column.DataControl = this;
            }

            ApplySort();
            ApplyFilter();
        }

        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as GridViewColumnHeader)?.Column is not GridViewColumn column)
            {
                return;
            }

            var next = column.SortingState switch
            {
                SortingState.None => SortingState.Ascending,
                SortingState.Ascending => SortingState.Descending,
                _ => SortingState.None
            };

            SortDescriptors.Clear();
            if (next != SortingState.None)
            {
                SortDescriptors.Add(new ColumnSortDescriptor
                {
                    Column = column,
                    SortDirection = next == SortingState.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending
                });
            }
        }

        private void ApplySort()
        {
            var sorted = new Dictionary<GridViewColumn, ListSortDirection>();

            if (Items.CanSort && (_appliedSorts.Count > 0 || SortDescriptors.Count > 0))
            {
                using (Items.DeferRefresh())
                {
                    foreach (var sort in _appliedSorts)
                    {
                        Items.SortDescriptions.Remove(sort);
                    }

                    _appliedSorts.Clear();

                    // A column without a member path has nothing to sort by and stays unsorted.
                    foreach (var descriptor in SortDescriptors.OfType<ColumnSortDescriptor>())
                    {
                        var path = descriptor.Column?.MemberPath;
                        if (string.IsNullOrEmpty(path) || sorted.ContainsKey(descriptor.Column))
                        {
                            continue;
                        }

                        var sort = new SortDescription(path, descriptor.SortDirection);
                        Items.SortDescriptions.Insert(_appliedSorts.Count, sort);
                        _appliedSorts.Add(sort);
                        sorted.Add(descriptor.Column, descriptor.SortDirection);
                    }
                }
            }

            foreach (var column in Columns.OfType<GridViewColumn>())
            {
                column.SortingState = !sorted.TryGetValue(column, out var direction)
                    ? SortingState.None
                    : direction == ListSortDirection.Ascending ? SortingState.Ascending : SortingState.Descending;
            }
        }

        /// <summary>
        /// The filter of a column, kept while the column is in the grid; a new one takes over what
        /// the previous one had set.
        /// </summary>
        internal FilteringViewModel PrepareFilter(GridViewColumn column)
        {
            _filters.TryGetValue(column, out var previous);
            previous?.Detach();

            var filter = new FilteringViewModel(column, RowsOf(), previous);
            _filters[column] = filter;

            return filter;
        }

        internal void ApplyFilter()
        {
            if (!Items.CanFilter)
            {
                return;
            }

            var active = _filters.Values.Where(f => f.IsFiltering).ToList();
            if (active.Count == 0 && !_filterApplied)
            {
                return;
            }

            // The rows' own view may filter already; that filter keeps applying under the columns'.
            if (!_filterApplied)
            {
                _viewFilter = Items.Filter;
            }

            _filterApplied = active.Count > 0;

            var viewFilter = _viewFilter;
            Items.Filter = !_filterApplied
                ? viewFilter
                : item => (viewFilter == null || viewFilter(item)) && active.All(f => f.Accepts(item));
        }

        private IEnumerable<object> RowsOf()
        {
            return (ItemsSource ?? Items).Cast<object>();
        }
    }
}
