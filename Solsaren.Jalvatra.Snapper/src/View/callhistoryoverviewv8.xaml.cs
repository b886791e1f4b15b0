/*
 * Code-behind for the call history overview: it hands loading, unloading and list selection to a
 * view model fetched from the DI container, and slides a highlight border under the selected tab.
 * The tab list box and the highlight border each store themselves from their own Loaded event. The
 * animation runs only once both are stored and an item is selected, so whichever loads second sets
 * the initial position. The storyboard animates the X of the border's TranslateTransform, so the
 * border's RenderTransform must be a TranslateTransform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    ///     Interaction logic for CallHistoryOverviewV8.xaml
    /// </summary>
    public partial class CallHistoryOverviewV8 : UserControl
    {
        private readonly Storyboard _storyboard;
        private Border? _border;
        private DoubleAnimation _borderTabAnimation;
        private ListBox? _listbox;

        public CallHistoryOverviewV8()
        {
            InitializeComponent();

            // Model resolves MainViewModel on every read, so these Loaded and Unloaded handlers
            // belong to the CallHistoryOverviewViewModel that existed when the control was
            // constructed.
            Loaded += Model.OnCallHistoryOverViewLoaded;
            Unloaded += Model.OnCallHistoryOverViewUnloaded;

            // create a storyboard for animation
            _borderTabAnimation = new DoubleAnimation();
            _borderTabAnimation.To = 0;
            _borderTabAnimation.Duration = TimeSpan.FromMilliseconds(200);

            Storyboard.SetTargetProperty(_borderTabAnimation,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            _storyboard = new Storyboard();
            _storyboard.Children.Add(_borderTabAnimation);
        }

        protected CallHistoryOverviewViewModel Model
        {
            // This is not cached, so every call reflects whatever CallHistoryOverviewViewModel
            // MainViewModel holds at that moment.
            get { return Ioc.Default.GetRequiredService<MainViewModel>().CallHistoryOverviewViewModel; }
        }

        private void OnCallHistorySelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            Model.OnCallHistoryItemsSelectionChanged(sender, args);
        }

        private void DoListBoxBorderAnimation(bool isInitializationView = false)
        {
            if (_border == null || _listbox == null || _listbox.SelectedItem == null)
            {
                return;
            }

            // the number of the tabs
            var tabsLength = System.Enum.GetNames(typeof(CallHistoryType)).Length;
            // Each CallHistoryType name counts as one tab, so every tab gets an equal share of the
            // width: 4 names on a 400-wide list box give 100 each.
            var width = _listbox.ActualWidth / tabsLength;
            // the clicked tab's index of all tabs, 0-based
            var selectedIndex = (int) (CallHistoryType) _listbox.SelectedItem;

            // The selected item is the enum value, and its integer is used as the tab position, so
            // the list box order must match the enum's numeric values. For example, value 2 with
            // width 100 moves the border to X = 200.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _border.Width = width;
                _borderTabAnimation.To = width * selectedIndex;
                // The first placement jumps into position with zero duration, while user
                // selections slide over 200 ms.
                _borderTabAnimation.Duration =
                    isInitializationView ? TimeSpan.FromMilliseconds(0) : TimeSpan.FromMilliseconds(200);
                _storyboard.Begin(_border);
            });
        }

        private void OnListBoxLoaded(object sender, RoutedEventArgs e)
        {
            _listbox = (ListBox) sender;

            DoListBoxBorderAnimation(true);
        }

        private void OnSelectedItemBoxBorderLoaded(object sender, RoutedEventArgs e)
        {
            _border = (Border) sender;

            DoListBoxBorderAnimation(true);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            DoListBoxBorderAnimation();

            // Changing the tab also closes the option menu.
            Model.CallHistoryOptionMenuViewModel.IsOptionMenuShowing = false;
        }
    }
}
