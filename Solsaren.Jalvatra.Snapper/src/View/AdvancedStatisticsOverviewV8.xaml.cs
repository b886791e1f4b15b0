/*
 * Slides the statistics grid up or down to match the tab selected in the organize view model. When
 * the grid's DataContext becomes a view model, the code subscribes to its OrganizeViewModel's
 * PropertyChanged event. Each SelectedTab change retargets one shared 0.25-second animation on the
 * grid's TranslateTransform.Y and restarts it. Clearing the DataContext unsubscribes and drops the
 * model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    public partial class AdvancedStatisticsOverviewV8
    {
        private static readonly Logger _log = new("AdvancedStatisticsOverviewV8");

        private readonly Storyboard _storyboard;
        private DoubleAnimation _doubleAnimation;
        private AdvancedStatisticsOverviewViewModel _model;

        public AdvancedStatisticsOverviewV8()
        {
            InitializeComponent();

            AdvancedStatisticsGridView.DataContextChanged += OnDataContextChanged;

            _doubleAnimation = new DoubleAnimation
            {
                Duration = new Duration(System.TimeSpan.FromSeconds(0.25))
            };

            // This path only resolves if the grid's RenderTransform is a TranslateTransform.
            Storyboard.SetTargetProperty(_doubleAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

            _storyboard = new Storyboard();
            _storyboard.Children.Add(_doubleAnimation);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedTab")
            {
                // Invoke applies the change on the application's UI thread, whichever thread
                // raised PropertyChanged, and blocks the caller until it is done.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Filter slides to 500, Sort to 150, and any other tab back to 0.
                    int targetY = _model.OrganizeViewModel.SelectedTab switch
                    {
                        AdvStatisticsTabTypeV8.Filter => 500,
                        AdvStatisticsTabTypeV8.Sort => 150,
                        _ => 0
                    };

                    _doubleAnimation.To = targetY;
                    _storyboard.Begin(AdvancedStatisticsGridView);
                });
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue is not null)
            {
                // The cast throws if the new DataContext is not an
                // AdvancedStatisticsOverviewViewModel.
                _model = (AdvancedStatisticsOverviewViewModel)args.NewValue;
                _model.OrganizeViewModel.PropertyChanged += OnPropertyChanged;
            }
            else if (_model is not null)
            {
                _model.OrganizeViewModel.PropertyChanged -= OnPropertyChanged;
                _model = null;
            }
        }
    }
}
