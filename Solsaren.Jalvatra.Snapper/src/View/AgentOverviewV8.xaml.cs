/*
 * Moves a highlight Border under the selected item of a ListBox that shows Model.OptionList. The
 * list and the border each report through their Loaded handlers, and the animation runs only once
 * both are known and the list has options. On load the border jumps into place, while later
 * selection changes slide it over 200 ms. Its width is an equal share of the list's width, and its
 * X offset is that share times the selected index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    public partial class AgentOverviewV8
    {
        private Storyboard _storyboard;
        private Border _border;
        private DoubleAnimation _borderTabAnimation;
        private ListBox _listbox;

        /// <summary>
        /// Resolved from the IoC container on every access; GetRequiredService throws if
        /// MainViewModelV8 is not registered.
        /// </summary>
        protected AgentOverviewViewModel Model => Ioc.Default.GetRequiredService<MainViewModelV8>().MainViewModel.AgentOverviewViewModel;

        public AgentOverviewV8()
        {
            InitializeComponent();

            _borderTabAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(200),
            };

            Storyboard.SetTargetProperty(_borderTabAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            _storyboard = new Storyboard();
            _storyboard.Children.Add(_borderTabAnimation);
        }

        private void DoListBoxBorderAnimation(bool isInitializationView = false)
        {
            // Returns until both Loaded handlers have stored their element, and keeps an empty
            // list from causing a division by zero below.
            if (_listbox == null || _border == null || Model.OptionList.Count == 0)
            {
                return;
            }

            // Example: a 400-wide list with 4 options and the third one selected gives a width of
            // 100 and an X offset of 200.
            double width = _listbox.ActualWidth / Model.OptionList.Count;
            int index = Model.OptionList.IndexOf((AgentOptionViewModel)_listbox.SelectedItem);

            Application.Current.Dispatcher.Invoke(() =>
            {
                _border.Width = width;
                _borderTabAnimation.To = width * index;
                // A zero duration on load places the border at once instead of sliding it from its
                // previous spot.
                _borderTabAnimation.Duration = isInitializationView ? TimeSpan.FromMilliseconds(0) : TimeSpan.FromMilliseconds(200);

                _storyboard.Begin(_border);
            });
        }

        private void OnListBoxLoaded(object sender, RoutedEventArgs e)
        {
            _listbox = (ListBox)sender;
            DoListBoxBorderAnimation(isInitializationView: true);
        }

        private void OnSelectedItemBoxBorderLoaded(object sender, RoutedEventArgs e)
        {
            _border = (Border)sender;
            DoListBoxBorderAnimation(isInitializationView: true);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            DoListBoxBorderAnimation(isInitializationView: false);
        }
    }
}
