// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.RadComboBox, on the plain WPF ComboBox.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A combo box that also keeps a list of selected items. Picking an item in the drop-down makes it
    /// the one selected item; items added to or removed from <see cref="SelectedItems"/> in code are
    /// reported through SelectionChanged, and the first of them is shown as the selected item.
    /// </summary>
    public class RadComboBox : ComboBox
    {
        private readonly ObservableCollection<object> _selectedItems = new();
        private List<object> _reported = new();
        private bool _syncing;

        public RadComboBox()
        {
            _selectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        public IList SelectedItems => _selectedItems;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!_syncing)
            {
                // Picked in the drop-down: it becomes the one selected item.
                _syncing = true;
                try
                {
                    _selectedItems.Clear();
                    if (SelectedItem != null)
                    {
                        _selectedItems.Add(SelectedItem);
                    }
                }
                finally
                {
                    _syncing = false;
                }
            }

            // The box updates what it shows; the change is reported once, with every item of
            // SelectedItems that came or went, not only the one shown.
            e.Handled = true;
            base.OnSelectionChanged(e);

            if (!_syncing)
            {
                ReportSelectedItems();
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncing)
            {
                return;
            }

            _syncing = true;
            try
            {
                SelectedItem = _selectedItems.FirstOrDefault();
            }
            finally
            {
                _syncing = false;
            }

            ReportSelectedItems();
        }

        private void ReportSelectedItems()
        {
            // A Reset (Clear) carries no old items, so the change is worked out against what was last
            // reported.
            var added = _selectedItems.Where(item => !_reported.Contains(item)).ToList();
            var removed = _reported.Where(item => !_selectedItems.Contains(item)).ToList();
            _reported = _selectedItems.ToList();

            if (added.Count > 0 || removed.Count > 0)
            {
                RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removed, added));
            }
        }
    }
}
