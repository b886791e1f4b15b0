/*
 * An expandable list of one contact's call history that fills when IsSelected becomes true and
 * collapses when it becomes false. Selecting asks the owning overview view model to fetch the
 * contact's history and binds the list view to its ContactHistoryViewSource. Each change to the
 * list's items then animates MaxHeight to the item count times the ItemHeight resource.
 * Deselecting animates the height to zero and clears ItemsSource once the animation has had time
 * to finish. The list view reference exists only between its Loaded and Unloaded events, and
 * IsSelected changes outside that window are ignored.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    ///     Container for showing history of one contact
    /// </summary>
    public partial class CallRelatedItemHistoryV8 : UserControl
    {
        /// <summary>
        /// The default is false, and every change is routed to OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(CallRelatedItemHistoryV8),
            new PropertyMetadata(false, OnPropertyChanged));

        /// <summary>
        /// This must be set before IsSelected becomes true, since the selected branch dereferences
        /// it without a check.
        /// </summary>
        public static readonly DependencyProperty OverviewViewModelProperty = DependencyProperty.Register(
            nameof(OverviewViewModel), typeof(CallHistoryOverviewViewModel), typeof(CallRelatedItemHistoryV8));

        private readonly double _itemHeight;

        private readonly Storyboard _storyboard;

        // instantiated in event OnConversationHistoryItemsLoaded
        private ListView? _listview;

        private DoubleAnimation _doubleAnimation;

        public CallRelatedItemHistoryV8()
        {
            InitializeComponent();

            // The value is read once here; FindResource throws if no ItemHeight resource is found,
            // and the cast requires it to be a double.
            _itemHeight = (double) FindResource("ItemHeight");

            // create a storyboard for animation
            _doubleAnimation = new DoubleAnimation();
            _doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(.25));
            // No From value is set, so each run starts from the current MaxHeight, and a collapse
            // can take over from an expansion partway through.
            Storyboard.SetTargetProperty(_doubleAnimation, new PropertyPath(MaxHeightProperty));

            _storyboard = new Storyboard();
            _storyboard.Children.Add(_doubleAnimation);
        }

        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public CallHistoryOverviewViewModel OverviewViewModel
        {
            get { return (CallHistoryOverviewViewModel) GetValue(OverviewViewModelProperty); }
            set { SetValue(OverviewViewModelProperty, value); }
        }

        private static async void OnPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var control = (CallRelatedItemHistoryV8) dependencyObject;
            // when the lists are opened, but IsSelected of CallRelatedItemHistory
            // is set by OnCallStatusChanged, OnConversationHistoryItemsLoaded is not triggered
            // as no control is loaded
            if (control._listview == null)
            {
                return;
            }

            if (control.IsSelected)
            {
                var model = control.OverviewViewModel;
                model.CallHistoryOptionMenuViewModel.GetCallHistoryOfContactV8();

                control._listview.ItemsSource = model.ContactHistoryViewSource.View;
            }
            else
            {
                control.DoAnimation(0);
                // The delay matches the 0.25 s animation, so ItemsSource is cleared only after the
                // list has collapsed.
                await Task.Delay(250);
                // The control may have been unloaded during the delay, leaving _listview null.
                if (control._listview != null)
                {
                    control._listview.ItemsSource = null;
                }
            }
        }

        private void OnConversationHistoryItemsLoaded(object sender, RoutedEventArgs args)
        {
            _listview = (ListView) sender;

            // no height at the beginning
            _listview.MaxHeight = 0;

            ((INotifyCollectionChanged) _listview.Items).CollectionChanged += OnCollectionChanged;
        }

        private void OnConversationHistoryItemsUnloaded(object sender, RoutedEventArgs args)
        {
            ((INotifyCollectionChanged) _listview!.Items).CollectionChanged -= OnCollectionChanged;
            // With the reference cleared, later IsSelected changes return early until the list
            // view loads again.
            _listview = null;
        }

        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // The height follows the item count: 5 items with an ItemHeight of 40 animate
            // MaxHeight to 200.
            DoAnimation(_listview!.Items.Count);
        }

        private void DoAnimation(int count)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _doubleAnimation.To = count * _itemHeight;
                // The storyboard is begun on the list view, so the MaxHeight property path
                // resolves against it.
                _storyboard.Begin(_listview!);
            });
        }
    }
}
