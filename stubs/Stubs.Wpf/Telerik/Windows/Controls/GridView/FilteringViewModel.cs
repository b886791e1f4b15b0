// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.GridView.FilteringViewModel.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Telerik.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The filter of one grid column, shown by its filtering control: the column's distinct values,
    /// any of which can be ticked, and a filter on the value. A row passes when its value is one of
    /// the ticked ones (if any is ticked) and matches the value filter (if that has a value).
    /// </summary>
    public class FilteringViewModel
    {
        private readonly GridViewColumn _column;

        internal FilteringViewModel(GridViewColumn column, IEnumerable<object> rows, FilteringViewModel previous)
        {
            _column = column;

            var active = previous?.DistinctValues.Where(v => v.IsActive).Select(v => v.ConvertedValue).ToList();

            DistinctValues = rows
                .Select(column.ValueOf)
                .Distinct()
                .Select(value => new DistinctValueViewModel(value) { IsActive = active != null && active.Contains(value) })
                .ToList();

            Filter1 = new FilterDescriptorViewModel();
            if (previous != null)
            {
                Filter1.Operator = previous.Filter1.Operator;
                Filter1.Value = previous.Filter1.Value;
            }

            foreach (var distinctValue in DistinctValues)
            {
                distinctValue.PropertyChanged += OnFilterChanged;
            }

            Filter1.PropertyChanged += OnFilterChanged;
        }

        public IEnumerable<DistinctValueViewModel> DistinctValues { get; }

        public FilterDescriptorViewModel Filter1 { get; }

        internal bool IsFiltering => DistinctValues.Any(v => v.IsActive) || HasValue;

        private bool HasValue => Filter1.Value != OperatorValueFilterDescriptorBase.UnsetValue
                                 && !string.IsNullOrEmpty(Filter1.Value?.ToString());

        internal bool Accepts(object row)
        {
            var value = _column.ValueOf(row);

            var ticked = DistinctValues.Where(v => v.IsActive).ToList();
            if (ticked.Count > 0 && !ticked.Any(v => Equals(v.ConvertedValue, value)))
            {
                return false;
            }

            if (!HasValue)
            {
                return true;
            }

            // Contains is the one operator there is.
            return value?.ToString()?.IndexOf(Filter1.Value.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal void Clear()
        {
            foreach (var distinctValue in DistinctValues)
            {
                distinctValue.IsActive = false;
            }

            Filter1.Value = OperatorValueFilterDescriptorBase.UnsetValue;
        }

        /// <summary>
        /// Stops following this filter once another has taken the column over.
        /// </summary>
        internal void Detach()
        {
            foreach (var distinctValue in DistinctValues)
            {
                distinctValue.PropertyChanged -= OnFilterChanged;
            }

            Filter1.PropertyChanged -= OnFilterChanged;
        }

        private void OnFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            _column.DataControl?.ApplyFilter();
        }
    }
}
