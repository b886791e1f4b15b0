/*
 * Code-behind for a tab control that slides a highlight border under the selected tab. The tab
 * control and the border each store themselves on Loaded and request a zero-duration placement, so
 * whichever loads second positions the border. Later selection changes animate it over 200 ms. The
 * border's width is set to an equal share of the control's width, and it moves by animating the X
 * of its TranslateTransform render transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Solsaren.Jalvatra.Snapper.Enum;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    ///     Interaction logic for CallOverviewV8.xaml
    /// </summary>
    public partial class CallOverviewV8 : UserControl
    {
        private readonly Storyboard _storyboard;
        private Border? _border;
        private DoubleAnimation _borderTabAnimation;
        private TabControl? _tabControl;

        public CallOverviewV8()
        {
            InitializeComponent();

            // create a storyboard for animation
            _borderTabAnimation = new DoubleAnimation();
            _borderTabAnimation.To = 0;
            _borderTabAnimation.Duration = TimeSpan.FromMilliseconds(200);

            Storyboard.SetTargetProperty(_borderTabAnimation,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            _storyboard = new Storyboard();
            _storyboard.Children.Add(_borderTabAnimation);
        }

        private void DoTabControlBorderAnimation(bool isInitializationView = false)
        {
            // The HasItems check keeps the division below from using a zero tab count.
            if (_tabControl == null || _border == null || !_tabControl.HasItems)
            {
                return;
            }

            // the number of the tabs
            var tabsLength = _tabControl.Items.Count;
            var width = _tabControl.ActualWidth / tabsLength;
            // the clicked tab's index of all tabs, 0-based
            var selectedIndex = _tabControl.Items.IndexOf(_tabControl.SelectedItem);

            // IndexOf returns -1 when nothing is selected, and that case leaves the border where
            // it is. With 3 tabs on a 300-wide control and the second tab selected, the border
            // gets width 100 and moves to X = 100.
            if (selectedIndex < 0)
            {
                return;
            }

            // These handlers already run on the UI thread, where Invoke runs the delegate right
            // away.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _border.Width = width;
                _borderTabAnimation.To = width * selectedIndex;
                _borderTabAnimation.Duration =
                    isInitializationView ? TimeSpan.FromMilliseconds(0) : TimeSpan.FromMilliseconds(200);
                _storyboard.Begin(_border);
            });
        }

        private void OnSettingsTabsLoaded(object sender, RoutedEventArgs e)
        {
            _tabControl = (TabControl) sender;

            DoTabControlBorderAnimation(true);
        }

        private void OnSelectedItemTabBorderLoaded(object sender, RoutedEventArgs e)
        {
            _border = (Border) sender;

            DoTabControlBorderAnimation(true);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            DoTabControlBorderAnimation();
        }
    }
}
