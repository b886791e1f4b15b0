/*
 * Adds a search box and ascending/descending sort buttons to a Telerik grid column's filter popup.
 * Prepare connects the control to a column: it sets a case-insensitive substring filter on the
 * default view of the view model's distinct values, and it keeps SortingState in step with the
 * column. Any change to FilterText refreshes that view, so the list narrows as the text changes.
 * OnApplyTemplate gives the template parts routed commands, and this control's command bindings
 * send them to SelectItemAction or OrderAction. Clearing the filter also removes the grid's sort
 * descriptors and empties the search text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using TextBox = System.Windows.Controls.TextBox;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// Each part is optional: the attach methods skip any part the template lacks, and its command
    /// is then never raised.
    /// </summary>
    [TemplatePart(Name = "PART_SearchTextBox", Type = typeof(SearchTextBox))]
    [TemplatePart(Name = "PART_SortAscendingButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_SortDescendingButton", Type = typeof(Button))]
    public class AnywhereFilteringControl : FilteringControl
    {
        private SearchTextBox SearchTextBox;
        private Button AscendingButton;
        private Button DescendingButton;

        public static readonly DependencyProperty DistinctValueViewSourceProperty =
            DependencyProperty.Register(nameof(DistinctValueViewSource), typeof(ICollectionView), typeof(AnywhereFilteringControl), new PropertyMetadata(null));

        public ICollectionView DistinctValueViewSource
        {
            get => (ICollectionView)GetValue(DistinctValueViewSourceProperty);
            set => SetValue(DistinctValueViewSourceProperty, value);
        }

        public static readonly DependencyProperty FilterTextProperty =
            DependencyProperty.Register("FilterText", typeof(string), typeof(AnywhereFilteringControl),
                new PropertyMetadata("", FilterTextChangedCallback));

        public string FilterText
        {
            get => (string)GetValue(FilterTextProperty);
            set => SetValue(FilterTextProperty, value);
        }

        /// <summary>
        /// Refresh runs CustomFilter again for every distinct value; before Prepare has set the
        /// view, nothing happens.
        /// </summary>
        private static void FilterTextChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as AnywhereFilteringControl)?.DistinctValueViewSource?.Refresh();
        }

        public static readonly DependencyProperty SortingStateProperty =
            DependencyProperty.Register("SortingState", typeof(SortingState), typeof(AnywhereFilteringControl),
                new PropertyMetadata(SortingState.None));

        public SortingState SortingState
        {
            get => (SortingState)GetValue(SortingStateProperty);
            set => SetValue(SortingStateProperty, value);
        }


        /// <summary>
        /// Raised by the search box through its Command property and handled only by the binding
        /// that AttachCommands adds to this control.
        /// </summary>
        private readonly RoutedUICommand _selectItemCommand = new RoutedUICommand("SelectItem", "SelectItem", typeof(SearchTextBox));

        private void AttachCommands()
        {
            CommandBindings.Add(new CommandBinding(_selectItemCommand, (d, e) => { SelectItemAction(true); }));
            CommandBindings.Add(new CommandBinding(_orderDescendingCommand, (d, e) => { OrderAction(ListSortDirection.Descending); }));
            CommandBindings.Add(new CommandBinding(_orderAscendingCommand, (d, e) => { OrderAction(ListSortDirection.Ascending); }));
        }

        static AnywhereFilteringControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnywhereFilteringControl), new FrameworkPropertyMetadata(typeof(AnywhereFilteringControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachSearchTextBox();
            AttachAscendingToggelButton();
            AttachDescendingToggelButton();
            AttachCommands();
        }

        /// <summary>
        /// The handler is removed from the old column before base.Prepare replaces Column, so a
        /// reused control stops following the previous column. Any exception is swallowed, for
        /// example when DataContext is not a FilteringViewModel, and the filter and sort mirroring
        /// are then left unset.
        /// </summary>
        public override void Prepare(GridViewColumn columnToPrepare)
        {
            try
            {
                if (Column != null)
                {
                    Column.SortingStateChanged -= ColumnOnSortingStateChanged;
                }

                base.Prepare(columnToPrepare);

                DistinctValueViewSource = CollectionViewSource.GetDefaultView((DataContext as FilteringViewModel).DistinctValues);
                DistinctValueViewSource.Filter = o => CustomFilter(o);

                // Copy the current state first, then subscribe, so later sort changes made
                // elsewhere also reach SortingState.
                SortingState = Column.SortingState;
                Column.SortingStateChanged += ColumnOnSortingStateChanged;
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// With FilterText "ab", a ConvertedValue of "Cabin" passes (index 1) and "xyz" does not. A
        /// null value counts as an empty string, so it passes only when FilterText is empty, and
        /// that case has already returned true.
        /// </summary>
        private bool CustomFilter(object obj)
        {
            if (string.IsNullOrEmpty(FilterText))
            {
                return true;
            }

            return ((obj as DistinctValueViewModel)?.ConvertedValue?.ToString() ?? string.Empty)
                .IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void AttachSearchTextBox()
        {
            if (!(GetTemplateChild("PART_SearchTextBox") is SearchTextBox searchTextBox))
            {
                return;
            }

            SearchTextBox = searchTextBox;
            SearchTextBox.Command = _selectItemCommand;
        }

        private void AttachAscendingToggelButton()
        {
            if (!(GetTemplateChild("PART_SortAscendingButton") is Button ascendingButton))
            {
                return;
            }

            AscendingButton = ascendingButton;
            AscendingButton.Command = _orderAscendingCommand;
        }

        private void AttachDescendingToggelButton()
        {
            if (!(GetTemplateChild("PART_SortDescendingButton") is Button descendingButton))
            {
                return;
            }

            DescendingButton = descendingButton;
            DescendingButton.Command = _orderDescendingCommand;
        }

        /// <summary>
        /// The argument is ignored. Marks the first distinct value that passes the current filter
        /// as active. It does nothing when the search box is empty or no values match.
        /// </summary>
        private void SelectItemAction(object obj)
        {
            if (string.IsNullOrEmpty(SearchTextBox?.Text))
            {
                return;
            }

            var toSelect = DistinctValueViewSource.OfType<DistinctValueViewModel>().FirstOrDefault();
            if (toSelect == null)
            {
                return;
            }

            toSelect.IsActive = true;
        }

        private readonly RoutedUICommand _orderDescendingCommand = new RoutedUICommand("OrderDescending", "OrderDescending", typeof(Button));
        private readonly RoutedUICommand _orderAscendingCommand = new RoutedUICommand("OrderAscending", "OrderAscending", typeof(Button));

        /// <summary>
        /// Compares enum names, since SortingState and ListSortDirection both name Ascending and
        /// Descending. If the column is already sorted Ascending and Ascending is chosen again, the
        /// descriptors are only cleared and the column ends up unsorted. Otherwise every existing
        /// sort, including one on another column, is dropped before this column's sort is added.
        /// </summary>
        private void OrderAction(ListSortDirection order)
        {
            var sortingState = SortingState.ToString();

            Column.DataControl.SortDescriptors.Clear();

            if (sortingState.Equals(order.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var stateToAsk = new ColumnSortDescriptor
            {
                Column = Column,
                SortDirection = order
            };

            Column.DataControl.SortDescriptors.Add(stateToAsk);
        }

        /// <summary>
        /// Runs on every sorting change of the column subscribed in Prepare, so the template can
        /// bind to SortingState.
        /// </summary>
        private void ColumnOnSortingStateChanged(object sender, RadRoutedPropertyChangedEventArgs<SortingState> args)
        {
            SortingState = args.NewValue;
        }

        protected override void OnClearFilter()
        {
            base.OnClearFilter();
            // Removes all of the grid's sort descriptors, not only this column's.
            Column?.DataControl?.SortDescriptors?.Clear();
            if (SearchTextBox != null)
            {
                SearchTextBox.Text = "";
            }
        }
    }
}
