/*
 * Code-behind for the own-person overview control: it hooks presence handlers from the shared main
 * view model onto its load, unload and button events, and animates a placeholder's height when the
 * UCC expander is toggled. The expander and the placeholder presenter are captured in their own
 * Loaded handlers, so the toggle handler depends on both having loaded first. One DoubleAnimation
 * inside one Storyboard is reused for both directions by rewriting its From and To before each
 * Begin.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View {
    /// <summary>
    /// Interaction logic for MePersonOverview.xaml
    /// </summary>
    public partial class MePersonOverview : UserControl
    {
        private readonly Storyboard _uccExpanderStoryboard;
        private readonly double _uccItemHeight;
        private readonly int _uccCountLimit;

        private DoubleAnimation _doubleAnimation;
        private ContentPresenter _placeholderContentPresenter;
        private Expander _expander;

        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1204:Static elements should appear before instance elements", Justification = "Required to bypass errors because of C# 8 implementation")]
        protected MainViewModelV8 MainViewModel => Ioc.Default.GetRequiredService<MainViewModelV8>();
        
        public MePersonOverview()
        {
            this.InitializeComponent();
            _doubleAnimation = new DoubleAnimation();
            _doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(.125));
            Storyboard.SetTargetProperty(_doubleAnimation, new PropertyPath(HeightProperty));
            _uccExpanderStoryboard = new Storyboard();
            _uccExpanderStoryboard.Children.Add(_doubleAnimation);

            // Pixel height of one UCC row, multiplied by the row count to get the placeholder
            // height.
            _uccItemHeight = (double)FindResource("UCCItemHeight");
            // The IndexLimit resource is a string, so it is parsed; with "3" the limit becomes 4,
            // and six items then give 6 - 4 = 2 extra rows.
            _uccCountLimit = int.Parse((string)FindResource("IndexLimit")) + 1;

            // MainViewModel resolves the service from Ioc on each access, so these subscriptions
            // go to whatever MePersonPresence exists when the constructor runs.
            this.Loaded += MainViewModel.MePerson.MePersonPresence.OnLoaded;
            this.Unloaded += MainViewModel.MePerson.MePersonPresence.OnUnLoaded;

            this.ButtonSettingsOverview.PreviewMouseLeftButtonDown += MainViewModel.MePerson.MePersonPresence.OnSettingsButton;
            this.AddUCCButton.PreviewMouseLeftButtonDown += MainViewModel.MePerson.MePersonPresence.OnSettingsButtonTabUcc;           
        }

        private void OnUCCExpanderExpanded()
        {
            // Only rows beyond the limit are animated; with 2 rows and a row height of 30 the
            // placeholder grows from 0 to 60.
            var rows = UCCExpanderList.Items.Count - _uccCountLimit;
            _doubleAnimation.To = rows * _uccItemHeight;
            _doubleAnimation.From = 0;
            // The placeholder is the animation's target, so its Height is animated, and
            // OnUCCPlaceHolderLoaded must already have set it.
            _uccExpanderStoryboard.Begin(_placeholderContentPresenter);
        }

        private void OnUCCExpanderCollapsed()
        {
            var rows = UCCExpanderList.Items.Count - _uccCountLimit;
            _doubleAnimation.To = 0;
            // Collapsing reverses the expand animation, shrinking from the extra rows' height back
            // to 0.
            _doubleAnimation.From = rows * _uccItemHeight;
            _uccExpanderStoryboard.Begin(_placeholderContentPresenter);
        }

        private void OnUCCPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            // Invoke runs the delegate synchronously on the UI thread before this handler returns.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // Handling the event stops the toggle button toggling itself, so its IsChecked is
                // set here to stay in step with the expander.
                args.Handled = true;
                var toggleButton = (ToggleButton)sender;
                if (_expander.IsExpanded)
                {
                    _expander.IsExpanded = false;
                    toggleButton.IsChecked = false;
                    OnUCCExpanderCollapsed();
                }
                else
                {
                    _expander.IsExpanded = true;
                    toggleButton.IsChecked = true;
                    OnUCCExpanderExpanded();
                }
            }));
        }

        private void OnUCCPlaceHolderLoaded(object sender, RoutedEventArgs e)
        {
            _placeholderContentPresenter = (ContentPresenter)sender;
        }

        private void OnUCCExpanderLoaded(object sender, RoutedEventArgs e)
        {
            _expander = (Expander)sender;
        }

        private async void OnPresenceItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            var border = (Border)sender;
            // The row view model for the clicked item travels in the border's Tag, and the main
            // view model is read from DataContext here rather than from Ioc.
            await ((MainViewModelV8)DataContext).MePerson.MePersonPresence.ChangePresenceAsync((MePersonPresenceRowViewModel)border.Tag);
        }

        private void OnUCCCheckboxPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            // Marking the event handled keeps the checkbox from changing its own state; the bound
            // command does the work with its parameter.
            args.Handled = true;
            var checkBox = (CheckBox)sender;
            checkBox.Command.Execute(checkBox.CommandParameter);
        }

        private void OnScrollViewerMePersonOverviewLoaded(object sender, RoutedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // Each time the scroll viewer loads, it starts again at the top.
            scrollViewer.ScrollToTop();
        }
    }
}
