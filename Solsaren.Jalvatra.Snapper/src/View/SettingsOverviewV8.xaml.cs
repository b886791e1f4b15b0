/*
 * Code-behind for a tabbed settings view. It keeps a border under the tab headers sized to one
 * tab's width and slides it to the selected tab, returns to the MePerson page when the back
 * element is pressed, and on load can select the UCC tab and run its add command. The border can
 * only be placed once both the tab control and the border have loaded, in either order, so each
 * Loaded handler stores its element and then tries the animation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for SettingsOverviewV8.xaml
    /// </summary>
    public partial class SettingsOverviewV8 : UserControl
    {
        /// <summary>
        /// Built once in the constructor and reused for every move of the border, with only To and
        /// Duration changed between runs.
        /// </summary>
        private Storyboard _storyboard;
        private Border _border;
        private DoubleAnimation _borderTabAnimation;
        private TabControl _tabControl;
        /// <summary>
        /// Set when focus leaves this control for a TextBox, so the next mouse press on the tab
        /// control takes focus back.
        /// </summary>
        private bool _isChatboxFocused;

        #region Properties

        /// <summary>
        /// Both view models are resolved from the container on every access rather than cached.
        /// </summary>
        protected MainViewModelV8 MainViewModel => Ioc.Default.GetRequiredService<MainViewModelV8>();
        protected SettingsOverviewViewModelV8 Model => Ioc.Default.GetRequiredService<SettingsOverviewViewModelV8>();

        #endregion

        #region Constructors

        public SettingsOverviewV8()
        {
            this.InitializeComponent();
            this.LeaveSettingsOverview.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown;

            _borderTabAnimation = new DoubleAnimation();
            _borderTabAnimation.To = 0;
            _borderTabAnimation.Duration = TimeSpan.FromMilliseconds(200);
            // The path requires the border's RenderTransform to be a TranslateTransform.
            Storyboard.SetTargetProperty(_borderTabAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
            _storyboard = new Storyboard();
            _storyboard.Children.Add(_borderTabAnimation);
        }

        #endregion

        #region Event Handlers

        private void DoTabControlBorderAnimation(bool isInitializationView = false)
        {
            // Returns until both Loaded handlers have run; the tab count check also keeps the
            // division below from dividing by zero.
            if (_tabControl == null || _border == null || this.Model.Tabs.Count == 0)
            {
                return;
            }

            // Example: a tab control 600 wide with 3 tabs gives a width of 200, and selecting
            // index 2 slides the border to X = 400.
            double width = _tabControl.ActualWidth / this.Model.Tabs.Count;
            var index = this.Model.Tabs.IndexOf((SettingsTabViewModel)_tabControl.SelectedItem);

            Application.Current.Dispatcher.Invoke(() =>
            {
                _border.Width = width;
                _borderTabAnimation.To = width * index;
                // A zero duration on first layout makes the border jump into place instead of
                // sliding in from the left.
                _borderTabAnimation.Duration = isInitializationView ? TimeSpan.FromMilliseconds(0) : TimeSpan.FromMilliseconds(200);
                _storyboard.Begin(_border);
            });
        }

        /// <summary>
        /// Event called when the mouse button is pressed over the back button
        /// </summary>
        /// <param name="sender">DependencyObject</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mePersonModel = this.MainViewModel.MePerson;

            // The navigation only runs when the command allows it; otherwise the press does
            // nothing.
            if (mePersonModel.ChangeViewCommand.CanExecute(SnapperV8MePersonPageView.MePerson))
            {
                mePersonModel.ChangeViewCommand.Execute(SnapperV8MePersonPageView.MePerson);
            }
        }

        /// <summary>
        /// Tab control loaded event
        /// </summary>
        /// <param name="sender">DependencyObject</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnSettingsTabsLoaded(object sender, RoutedEventArgs e)
        {
            _tabControl = (TabControl)sender;

            if (this.Model.OpenAddUccTab)
            {
                var addUccTab = this.Model.Tabs.FirstOrDefault(x => x.ViewModel is UccSettingsViewModel);

                if (addUccTab != null)
                {
                    _tabControl.SelectedItem = addUccTab;
                    var uccModel = (UccSettingsViewModel)addUccTab.ViewModel;

                    if (uccModel.AddUccCommand.CanExecute(null))
                    {
                        uccModel.AddUccCommand.Execute(null);
                        // The flag is cleared only after the add command ran, so if it could not
                        // run, the next load tries again.
                        this.Model.OpenAddUccTab = false;
                    }
                }
            }

            // Places the border at once if it has already loaded; otherwise its own Loaded handler
            // does this.
            this.DoTabControlBorderAnimation(true);
        }

        /// <summary>
        /// Tab control title border loaded event
        /// </summary>
        /// <param name="sender">DependencyObject</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnSelectedItemTabBorderLoaded(object sender, RoutedEventArgs e)
        {
            _border = (Border)sender;
            this.DoTabControlBorderAnimation(true);
        }

        /// <summary>
        /// Selection changed event
        /// </summary>
        /// <param name="sender">DependencyObject</param>
        /// <param name="args">SelectionChangedEventArgs</param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            this.DoTabControlBorderAnimation();
        }

        private void OnFocus(object sender, MouseButtonEventArgs e)
        {
            TabControl tabControl = (TabControl)sender;

            if (_isChatboxFocused)
            {
                tabControl.Focus();
                _isChatboxFocused = false;
            }
        }

        private void OnUserControlLostFocus(object sender, RoutedEventArgs e)
        {
            // A TextBox holding keyboard focus at this point is what marks focus as taken away for
            // OnFocus to restore.
            if (Keyboard.FocusedElement is TextBox)
            {
                _isChatboxFocused = true;
            }
        }

        #endregion
    }
}
