/*
 * A WPF TextBox that acts as a search field, with a clear button and a list of type items supplied
 * from outside. When the template is applied, it finds the named clear button and list view. It
 * wires the clear button and the Escape key to one routed command, which empties the text and
 * drops the selected item. It also copies the first newly selected list entry into
 * SelectedTypeItem. EmptyText defaults to "Search".
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    [TemplatePart(Name = "PART_ClearButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_TypeListView", Type = typeof(ListView))]
    public class SearchTextBoxV8 : TextBox
    {
        /// <summary>
        /// Text that a template can show; it defaults to "Search".
        /// </summary>
        public static readonly DependencyProperty EmptyTextProperty =
            DependencyProperty.Register("EmptyText", typeof(string), typeof(SearchTextBoxV8),
                new PropertyMetadata("Search"));

        public static readonly DependencyProperty TypeItemSourceProperty =
            DependencyProperty.Register("TypeItemSource", typeof(IEnumerable), typeof(SearchTextBoxV8),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedTypeItemProperty =
            DependencyProperty.Register("SelectedTypeItem", typeof(object), typeof(SearchTextBoxV8),
                new PropertyMetadata(null));

        public string EmptyText
        {
            get { return (string)GetValue(EmptyTextProperty); }
            set { SetValue(EmptyTextProperty, value); }
        }

        public IEnumerable TypeItemSource
        {
            get { return (IEnumerable)GetValue(TypeItemSourceProperty); }
            set { SetValue(TypeItemSourceProperty, value); }
        }

        public object SelectedTypeItem
        {
            get { return GetValue(SelectedTypeItemProperty); }
            set { SetValue(SelectedTypeItemProperty, value); }
        }

        /// <summary>
        /// Each control has its own command instance. AttachCommands binds it to ClearSearchAction,
        /// and both the clear button and the Escape key raise it.
        /// </summary>
        private readonly RoutedUICommand _clearSearchCommand = new RoutedUICommand("ClearSearch", "ClearSearch", typeof(SearchTextBoxV8));

        protected Button ClearButton;

        protected ListView TypeListView;
        private void AttachCommands()
        {
            CommandBindings.Add(new CommandBinding(_clearSearchCommand,
                                                  (a, b) => ClearSearchAction(true)));
            InputBindings.Add(new KeyBinding(_clearSearchCommand, new KeyGesture(Key.Escape)));
        }

        static SearchTextBoxV8()
        {
            // Makes WPF look up the default style keyed by this type, which supplies the PART_
            // template parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBoxV8),
                new FrameworkPropertyMetadata(typeof(SearchTextBoxV8)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachClearSearchButton();
            AttachListView();
            AttachCommands();
            // Removing the handler before adding it keeps a single KeyDown handler even when the
            // template is applied more than once.
            KeyDown -= OnKeyDown;
            KeyDown += OnKeyDown;
        }

        private void AttachClearSearchButton()
        {
            // If the template has no Button named PART_ClearButton, the method returns and
            // ClearButton keeps whatever it held before.
            if (!(GetTemplateChild("PART_ClearButton") is Button clearButton)) return;
            ClearButton = clearButton;
            // Not focusable, so clicking it leaves keyboard focus in the text box.
            ClearButton.Focusable = false;
            ClearButton.Command = _clearSearchCommand;
        }

        private void AttachListView()
        {
            if (!(GetTemplateChild("PART_TypeListView") is ListView listView)) return;
            // Unhooks the list from an earlier template so that it stops writing SelectedTypeItem.
            if (TypeListView != null)
                TypeListView.SelectionChanged -= OnSelectionChanged;
            TypeListView = listView;
            TypeListView.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Resets the search by emptying the text and clearing the chosen type item.
        /// </summary>
        private void ClearSearchAction(object obj)
        {
            Text = string.Empty;
            SelectedTypeItem = null;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && SelectedTypeItem != null)
            {
                Text = Text;
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // A pure deselection (no added items) leaves SelectedTypeItem unchanged. If several
            // items are added at once, only the first is taken.
            if (args.AddedItems.Count == 0) return;
            SelectedTypeItem = args.AddedItems[0];
        }
    }
}
