/*
 * Backs a range-filter control whose two filter bounds, MinFilterValue and MaxFilterValue, are
 * kept at least one apart and turned into display text. Changing either bound recomputes
 * IsFilterSet against the full MinValue..MaxValue range, clamps that bound against the other, and
 * writes its text as hh:mm:ss when Type is TimeSpan, as a percentage when TypeName is "sla", or as
 * the plain number otherwise. Assigning Collection rebuilds both texts at once. Each bar Border
 * sizes itself on load from its Tag, HighestCollectionCount and the StatisticsHeight resource.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Snapper.Model;
using Binding = System.Windows.Data.Binding;

namespace Solsaren.Jalvatra.Snapper.View
{
    public partial class AdvancedStatisticsMultiSliderV8
    {
        /// <summary>
        /// Full height of a bar for the highest count, read from the "StatisticsHeight" resource;
        /// the cast throws unless that resource is a double.
        /// </summary>
        private readonly double _statisticsHeight;
        /// <summary>
        /// Smallest height a bar may get, one tenth of _statisticsHeight, so a bar with a small
        /// count never shrinks below this.
        /// </summary>
        private readonly double _minimumHeight;

        public AdvancedStatisticsMultiSliderV8()
        {
            InitializeComponent();
            // FindResource throws if no "StatisticsHeight" resource can be found from this
            // element, so InitializeComponent has to load the XAML resources first.
            _statisticsHeight = (double)FindResource("StatisticsHeight");
            _minimumHeight = _statisticsHeight / 10;
        }

        /// <summary>
        /// Every property here is registered with AffectsRender, so any change invalidates
        /// rendering; only MinFilterValue, MaxFilterValue and Collection also have change
        /// callbacks.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty TypeNameProperty = DependencyProperty.Register(nameof(TypeName), typeof(string), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Defaults to typeof(string), so a control with no Type set uses the non-TimeSpan
        /// formatting paths.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(nameof(Type), typeof(Type), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(typeof(string), FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MinValueTextProperty = DependencyProperty.Register(nameof(MinValueText), typeof(string), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(int), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MinFilterValueProperty = DependencyProperty.Register(nameof(MinFilterValue), typeof(int), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender, OnMinValueChanged));
        public static readonly DependencyProperty MaxValueTextProperty = DependencyProperty.Register(nameof(MaxValueText), typeof(string), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(int), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MaxFilterValueProperty = DependencyProperty.Register(nameof(MaxFilterValue), typeof(int), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender, OnMaxValueChanged));
        public static readonly DependencyProperty CollectionProperty = DependencyProperty.Register(nameof(Collection), typeof(IEnumerable<AdvancedStatisticTypeCollectionModel>), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnCollectionChanged));
        public static readonly DependencyProperty HighestCollectionCountProperty = DependencyProperty.Register(nameof(HighestCollectionCount), typeof(int), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IsSubMultiSliderProperty = DependencyProperty.Register(nameof(IsSubMultiSlider), typeof(bool), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IsMultiSliderExpandedProperty = DependencyProperty.Register(nameof(IsMultiSliderExpanded), typeof(bool), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IsFilterSetProperty = DependencyProperty.Register(nameof(IsFilterSet), typeof(bool), typeof(AdvancedStatisticsMultiSliderV8), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string TypeName
        {
            get => (string)GetValue(TypeNameProperty);
            set => SetValue(TypeNameProperty, value);
        }

        public Type Type
        {
            get => (Type)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public string MinValueText
        {
            get => (string)GetValue(MinValueTextProperty);
            set => SetValue(MinValueTextProperty, value);
        }

        public int MinValue
        {
            get => (int)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public int MinFilterValue
        {
            get => (int)GetValue(MinFilterValueProperty);
            set => SetValue(MinFilterValueProperty, value);
        }

        public string MaxValueText
        {
            get => (string)GetValue(MaxValueTextProperty);
            set => SetValue(MaxValueTextProperty, value);
        }

        public int MaxValue
        {
            get => (int)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public int MaxFilterValue
        {
            get => (int)GetValue(MaxFilterValueProperty);
            set => SetValue(MaxFilterValueProperty, value);
        }

        public IEnumerable<AdvancedStatisticTypeCollectionModel> Collection
        {
            get => (IEnumerable<AdvancedStatisticTypeCollectionModel>)GetValue(CollectionProperty);
            set => SetValue(CollectionProperty, value);
        }

        public int HighestCollectionCount
        {
            get => (int)GetValue(HighestCollectionCountProperty);
            set => SetValue(HighestCollectionCountProperty, value);
        }

        public bool IsSubMultiSlider
        {
            get => (bool)GetValue(IsSubMultiSliderProperty);
            set => SetValue(IsSubMultiSliderProperty, value);
        }

        public bool IsMultiSliderExpanded
        {
            get => (bool)GetValue(IsMultiSliderExpandedProperty);
            set => SetValue(IsMultiSliderExpandedProperty, value);
        }

        public bool IsFilterSet
        {
            get => (bool)GetValue(IsFilterSetProperty);
            set => SetValue(IsFilterSetProperty, value);
        }

        /// <summary>
        /// Runs after MinFilterValue changes. If the new minimum reaches or passes the maximum, it
        /// is pulled to MaxFilterValue - 1. That assignment re-enters this callback, and the nested
        /// run formats the clamped value before the outer run formats it again. Example: with a
        /// maximum of 50, setting the minimum to 60 leaves 49 and the text "49".
        /// </summary>
        private static void OnMinValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var multiSlider = CheckSender(sender);
            if (multiSlider is null)
            {
                return;
            }

            // Computed from the value just set, before any clamping; a re-entered call from the
            // clamp below recomputes it afterwards.
            CheckIsFilterSet(multiSlider);

            if (multiSlider.MinFilterValue >= multiSlider.MaxFilterValue)
            {
                multiSlider.MinFilterValue = multiSlider.MaxFilterValue - 1;
            }

            if (multiSlider.Type == typeof(TimeSpan))
            {
                multiSlider.MinValueText = UpdateTimeSpanValueText(multiSlider.MinFilterValue);
            }
            else if (multiSlider.TypeName.Equals("sla", StringComparison.OrdinalIgnoreCase))
            {
                multiSlider.MinValueText = $"{multiSlider.MinFilterValue}%";
            }
            else
            {
                multiSlider.MinValueText = $"{multiSlider.MinFilterValue}";
            }
        }

        /// <summary>
        /// Mirrors OnMinValueChanged, but the clamp branch does no formatting of its own. Assigning
        /// MinFilterValue + 1 re-enters this callback, and the nested run, now finding the maximum
        /// above the minimum, writes MaxValueText. Example: with a minimum of 20, setting the
        /// maximum to 10 leaves 21 and the text "21".
        /// </summary>
        private static void OnMaxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var multiSlider = CheckSender(sender);
            if (multiSlider is null)
            {
                return;
            }

            CheckIsFilterSet(multiSlider);

            if (multiSlider.MaxFilterValue <= multiSlider.MinFilterValue)
            {
                multiSlider.MaxFilterValue = multiSlider.MinFilterValue + 1;
            }
            else if (multiSlider.Type == typeof(TimeSpan))
            {
                multiSlider.MaxValueText = UpdateTimeSpanValueText(multiSlider.MaxFilterValue);
            }
            else if (multiSlider.TypeName.Equals("sla", StringComparison.OrdinalIgnoreCase))
            {
                multiSlider.MaxValueText = $"{multiSlider.MaxFilterValue}%";
            }
            else
            {
                multiSlider.MaxValueText = $"{multiSlider.MaxFilterValue}";
            }
        }

        /// <summary>
        /// Rebuilds both texts from the current filter values with the same three-way format
        /// choice, but does no clamping and leaves IsFilterSet unchanged.
        /// </summary>
        private static void OnCollectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var multiSlider = CheckSender(sender);
            if (multiSlider is null)
            {
                return;
            }

            if (multiSlider.Type == typeof(TimeSpan))
            {
                multiSlider.MinValueText = UpdateTimeSpanValueText(multiSlider.MinFilterValue);
                multiSlider.MaxValueText = UpdateTimeSpanValueText(multiSlider.MaxFilterValue);
            }
            else if (multiSlider.TypeName.Equals("sla", StringComparison.OrdinalIgnoreCase))
            {
                multiSlider.MinValueText = UpdateSLAValueText(multiSlider.MinFilterValue);
                multiSlider.MaxValueText = UpdateSLAValueText(multiSlider.MaxFilterValue);
            }
            else
            {
                multiSlider.MinValueText = UpdateValueText(multiSlider.MinFilterValue);
                multiSlider.MaxValueText = UpdateValueText(multiSlider.MaxFilterValue);
            }
        }

        /// <summary>
        /// Reads the value as whole seconds and shows the hours, minutes and seconds components:
        /// 3725 gives "01:02:05". Because hh is only the hours component, 90000 seconds (one day
        /// and one hour) gives "01:00:00".
        /// </summary>
        private static string UpdateTimeSpanValueText(int value) => TimeSpan.FromSeconds(double.Parse($"{value}")).ToString(@"hh\:mm\:ss");
        private static string UpdateSLAValueText(int value) => $"{value}%";
        private static string UpdateValueText(int value) => $"{value}";
            

        /// <summary>
        /// Returns the sender as this control, or null for any other DependencyObject, so the
        /// static callbacks can return early.
        /// </summary>
        private static AdvancedStatisticsMultiSliderV8 CheckSender(DependencyObject sender)
        {
            if (sender is not AdvancedStatisticsMultiSliderV8 multiSlider)
            {
                return null;
            }

            return multiSlider;
        }

        /// <summary>
        /// True when either bound is moved inside the full range. With MinValue 0 and MaxValue 100,
        /// filters 10..100 give true and 0..100 give false.
        /// </summary>
        private static void CheckIsFilterSet(AdvancedStatisticsMultiSliderV8 multiSlider) =>
            multiSlider.IsFilterSet = multiSlider.MaxFilterValue < multiSlider.MaxValue || multiSlider.MinFilterValue > multiSlider.MinValue;

        /// <summary>
        /// Loaded handler for a bar Border whose Tag holds its count; a null Tag leaves the height
        /// as it is.
        /// </summary>
        private void OnStatisticLoaded(object sender, RoutedEventArgs e)
        {
            var border = (Border)sender;

            if (border.Tag is null)
            {
                return;
            }
            
            // The count is parsed as a double in the current culture, so the division is not
            // truncated to an integer. Example: StatisticsHeight 100, HighestCollectionCount 20
            // and Tag "5" give 25; Tag "1" gives 5, which the next line raises to the floor of 10.
            var height = double.Parse(border.Tag.ToString()) / HighestCollectionCount * _statisticsHeight;
            border.Height = height > _minimumHeight ? height : _minimumHeight;
        }
    }
}
