/*
 * Slides the own-person content horizontally whenever the view model reports a view change,
 * opening the overview from the left and other views from the right. The content control is
 * captured on load, so a view change before that point finds no control to animate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View {
    /// <summary>
    /// Interaction logic for MePersonV8.xaml
    /// </summary>
    public partial class MePersonV8 : UserControl
    {
        private Storyboard _storyboard;
        private ContentControl _contentControl;

        protected MainViewModelV8 MainViewModel => Ioc.Default.GetRequiredService<MainViewModelV8>();

        public MePersonV8()
        {
            InitializeComponent();
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.To = 0.0;
            doubleAnimation.Duration = TimeSpan.FromMilliseconds(250);
            // The path targets the X offset of a TranslateTransform set as the element's
            // RenderTransform, so the animated content needs that transform.
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
            _storyboard = new Storyboard();
            _storyboard.Children.Add(doubleAnimation);

            // The subscription goes to the view model instance resolved at construction.
            MainViewModel.MePerson.ViewChanged += OnViewChanged;
        }

        private void OnContentControlLoaded(object sender, RoutedEventArgs  e)
        {
            // The view model's page views are set up once the content control is on screen, and
            // the control is kept for later animations.
            Ioc.Default.GetRequiredService<MainViewModelV8>().MePerson.InitializePageViews();
            _contentControl = (ContentControl) sender;
        }

        private void OnViewChanged(object sender, System.EventArgs args)
        {
            MePersonViewModel mePersonViewModel = (MePersonViewModel)sender;
            if (mePersonViewModel.SelectedItem == null)
            {
                // No selection means nothing to slide in.
                return;
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                var doubleAnimation = (DoubleAnimation)_storyboard.Children[0];
                if (mePersonViewModel.SelectedItem is MePersonOverview)
                {
                    // With a width of 400 the overview starts at -400 and slides right to 0; other
                    // views start at +400 and slide left.
                    doubleAnimation.From = -_contentControl.ActualWidth;
                }
                else
                {
                    doubleAnimation.From = _contentControl.ActualWidth;
                }                
                _storyboard.Begin(_contentControl);
            }));         
        }
    }
}
