/*
 * Holds the filter state of the advanced statistics view: a text filter scoped by a skill-or-agent
 * type, min/max range filters for seven statistics, and phone/chat channel toggles.
 * UpdateFilterTypeViewModels rebuilds each statistic's histogram of rounded values and its range
 * limits from the current rows, with change handlers detached while it writes. After that, range
 * and channel edits arriving through OnPropertyChanged, and text or filter-type edits, restart a
 * 250 ms DispatcherTimer. A burst of edits therefore yields one OnTimerTick, which logs the filter
 * values and refreshes the overview's V8 view. RestartFilterCounter separately recounts the active
 * filters into FilterCounter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Model;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class AdvancedStatisticsFilterViewModel : ObservableRecipient
    {
        #region Fields

        private static readonly Logger _log = new Logger(nameof(AdvancedStatisticsFilterViewModel), false);

        /// <summary>
        /// Debounce timer: each RestartCounter call stops and restarts it, so the tick fires only
        /// 250 ms after the last change. OnTimerTick stops it again, so each start produces at most
        /// one tick.
        /// </summary>
        private readonly DispatcherTimer _timer;

        private AdvStatisticsFilterTypeV8? _selectedFilterType;
        private string _filterText;

        private int _filterCounter;

        private string _headerHandledValueV8;
        private string _headerMissedValueV8;

        private const int _minimum = 0;
        /// <summary>
        /// Seed string for the power-of-ten divisor built in CheckAndGetStatisticTypeRoundUpValue.
        /// </summary>
        private const string _multiplier = "1";
        #endregion

        #region Properties

        #region V7
        public AdvancedStatisticTypeViewModel ActiveTime { get; }
        public AdvancedStatisticTypeViewModel DialoguesHandled { get; }
        public AdvancedStatisticTypeViewModel DialoguesAcceptedSla1 { get; }
        public AdvancedStatisticTypeViewModel DialoguesMissed { get; }
        public AdvancedStatisticTypeViewModel DialoguesQuickDropped { get; }
        public AdvancedStatisticTypeViewModel Aht { get; }
        public AdvancedStatisticTypeViewModel Sla { get; }
        /// <summary>
        /// The constructor fixes this to one phone entry and one chat entry. Each entry counts
        /// matching statistic rows and carries a checked flag.
        /// </summary>
        public ObservableCollection<AdvancedStatisticChannelFilterModel> Channels { get; }
        /// <summary>
        /// Holds the modalities whose channel is currently checked; OnPropertyChanged keeps it free
        /// of duplicates.
        /// </summary>
        public ObservableCollection<ExtendedModalityType> SelectedModalities { get; }
        #endregion

        public List<AdvStatisticsFilterTypeV8> FilterTypes { get; }

        public AdvStatisticsFilterTypeV8? SelectedFilterType
        {
            get => _selectedFilterType;
            set
            {
                _selectedFilterType = value;
                OnPropertyChanged(nameof(SelectedFilterType));
                // Any change of filter type, including setting it to null, both schedules a view
                // refresh and recounts the active filters.
                RestartCounter();
                RestartFilterCounter();
            }
        }

        public string FilterText
        {
            get => _filterText;
            set
            {
                // New non-empty text triggers work only when a filter type is chosen, because
                // RestartFilterCounter does not count text without a type as an active filter.
                if (!string.IsNullOrEmpty(value) && SelectedFilterType != null)
                {
                    RestartCounter();
                    RestartFilterCounter();
                }
                else if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(_filterText))
                {
                    // Clearing text that was non-empty also clears the filter type. That setter
                    // already restarts the timer and recounts, and the two calls below repeat
                    // both.
                    SelectedFilterType = null;
                    RestartCounter();
                    RestartFilterCounter();
                }

                // The field is written after the restart calls, so a RestartFilterCounter run
                // inside this setter still reads the previous text.
                _filterText = value;
                OnPropertyChanged(nameof(FilterText));
            }
        }

        /// <summary>
        /// Property used for logging current filter changes in OnTimerTick method.
        /// </summary>
        public int FilterCounter
        {
            get => _filterCounter;
            set
            {
                _filterCounter = value;
                OnPropertyChanged(nameof(FilterCounter));
            }
        }

        public string HeaderHandledValueV8
        {
            get => _headerHandledValueV8;
            set
            {
                _headerHandledValueV8 = value;
                OnPropertyChanged(nameof(HeaderHandledValueV8));
            }
        }

        public string HeaderMissedValueV8
        {
            get => _headerMissedValueV8;
            set
            {
                _headerMissedValueV8 = value;
                OnPropertyChanged(nameof(HeaderMissedValueV8));
            }
        }
        #endregion

        public AdvancedStatisticsFilterViewModel()
        {
            // ActiveTime and Aht hold integer seconds, which the log formats through
            // ConvertToTimeSpan. The other statistics are plain counts, or a percentage in the
            // case of Sla.
            ActiveTime = new AdvancedStatisticTypeViewModel(nameof(ActiveTime), typeof(TimeSpan));
            DialoguesHandled = new AdvancedStatisticTypeViewModel(nameof(DialoguesHandled), typeof(string));
            DialoguesAcceptedSla1 = new AdvancedStatisticTypeViewModel(nameof(DialoguesAcceptedSla1), typeof(string));
            DialoguesMissed = new AdvancedStatisticTypeViewModel(nameof(DialoguesMissed), typeof(string));
            DialoguesQuickDropped = new AdvancedStatisticTypeViewModel(nameof(DialoguesQuickDropped), typeof(string));
            Aht = new AdvancedStatisticTypeViewModel(nameof(Aht), typeof(TimeSpan));
            Sla = new AdvancedStatisticTypeViewModel(nameof(Sla), typeof(string));

            Channels = new ObservableCollection<AdvancedStatisticChannelFilterModel>()
            {
                 new AdvancedStatisticChannelFilterModel()
                 {
                     ModalityType = ExtendedModalityType.Phone
                 },
                  new AdvancedStatisticChannelFilterModel()
                 {
                     ModalityType = ExtendedModalityType.Chat
                 }
            };

            SelectedModalities = new ObservableCollection<ExtendedModalityType>();

            FilterTypes = new List<AdvStatisticsFilterTypeV8>() { AdvStatisticsFilterTypeV8.Skill, AdvStatisticsFilterTypeV8.Agent };

            // This runs before _timer exists. With an empty value and a still-null _filterText,
            // neither branch of the setter runs, so the not-yet-created timer is never touched.
            FilterText = string.Empty;

            _timer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(0.25)
            };

            _timer.Tick += OnTimerTick;
        }

        /// <summary>
        /// Method updates filter-types' properties based on the filter already given data.
        /// </summary>
        public void UpdateFilterTypeViewModels(IEnumerable<AdvancedStatisticRowFilterModel> statistics)
        {
            try
            {
                // Handlers are detached first so that the Clear calls and the MinValue, MaxValue
                // and MaxFilterValue writes below neither restart the timer nor recount filters.
                // They are reattached at the end.
                ActiveTime.PropertyChanged -= OnPropertyChanged;
                DialoguesHandled.PropertyChanged -= OnPropertyChanged;
                DialoguesAcceptedSla1.PropertyChanged -= OnPropertyChanged;
                DialoguesMissed.PropertyChanged -= OnPropertyChanged;
                DialoguesQuickDropped.PropertyChanged -= OnPropertyChanged;
                Aht.PropertyChanged -= OnPropertyChanged;
                Sla.PropertyChanged -= OnPropertyChanged;

                // Histogram entries are rebuilt from scratch on each call. HighestStatisticsCount
                // is not reset by this method.
                ActiveTime.Statistics.Clear();
                DialoguesHandled.Statistics.Clear();
                DialoguesAcceptedSla1.Statistics.Clear();
                DialoguesMissed.Statistics.Clear();
                DialoguesQuickDropped.Statistics.Clear();
                Aht.Statistics.Clear();
                Sla.Statistics.Clear();

                // These are running maxima of the rounded-up values for each statistic and become
                // the MaxValue limits. Sla has no maximum here because its limit is fixed at 100.
                int activeTimeValue = 0, dialoguesHandledValue = 0, dialoguesAcceptedSla1 = 0, dialoguesMissedValue = 0, dialoguesQuickDroppedValue = 0, ahtValue = 0;

                foreach (AdvancedStatisticChannelFilterModel item in Channels)
                {
                    // Channel counts are reset here and recomputed below, where only rows of
                    // RowType.Statistic add to them.
                    item.ModalityTypeCount = 0;
                    item.PropertyChanged -= OnPropertyChanged;
                }

                foreach (AdvancedStatisticRowFilterModel item in statistics)
                {
                    // Null rows are skipped. A null sequence itself throws in the foreach, and the
                    // catch below logs and swallows the exception.
                    if (item == null)
                    {
                        continue;
                    }

                    if (item.RowType == RowType.Statistic)
                    {
                        foreach (AdvancedStatisticChannelFilterModel channel in Channels)
                        {
                            if (channel.ModalityType == item.ModalityType)
                            {
                                channel.ModalityTypeCount++;
                            }
                        }
                    }       

                    // Every non-null row adds to all seven histograms, whatever its RowType. Only
                    // the six non-SLA results feed the maxima.
                    int activeTimeValueV8 = CheckAndGetStatisticTypeRoundUpValue(ActiveTime, item.ActiveTime);
                    int dialoguesHandledValueV8 = CheckAndGetStatisticTypeRoundUpValue(DialoguesHandled, item.DialoguesHandled);
                    int dialoguesAcceptedSla1V8 = CheckAndGetStatisticTypeRoundUpValue(DialoguesAcceptedSla1, item.DialoguesAcceptedSla1);
                    int dialoguesMissedValueV8 = CheckAndGetStatisticTypeRoundUpValue(DialoguesMissed, item.DialoguesMissed);
                    int dialoguesQuickDroppedValueV8 = CheckAndGetStatisticTypeRoundUpValue(DialoguesQuickDropped, item.DialoguesQuickDropped);
                    int ahtValueV8 = CheckAndGetStatisticTypeRoundUpValue(Aht, item.Aht);
                    CheckAndGetStatisticTypeRoundUpValue(Sla, item.Sla, isSla: true);

                    // For example, rows with ActiveTime 347 and 1210 return 350 and 1300, so
                    // activeTimeValue ends at 1300.
                    activeTimeValue = activeTimeValueV8 > activeTimeValue ? activeTimeValueV8 : activeTimeValue;
                    dialoguesHandledValue = dialoguesHandledValueV8 > dialoguesHandledValue ? dialoguesHandledValueV8 : dialoguesHandledValue;
                    dialoguesAcceptedSla1 = dialoguesAcceptedSla1V8 > dialoguesAcceptedSla1 ? dialoguesAcceptedSla1V8 : dialoguesAcceptedSla1;
                    dialoguesMissedValue = dialoguesMissedValueV8 > dialoguesMissedValue ? dialoguesMissedValueV8 : dialoguesMissedValue;
                    dialoguesQuickDroppedValue = dialoguesQuickDroppedValueV8 > dialoguesQuickDroppedValue ? dialoguesQuickDroppedValueV8 : dialoguesQuickDroppedValue;
                    ahtValue = ahtValueV8 > ahtValue ? ahtValueV8 : ahtValue;
                }

                ActiveTime.MinValue = 0;
                // When there were no rows, or every result was 0, the previous MaxValue is kept
                // rather than collapsing the range to zero.
                ActiveTime.MaxValue = activeTimeValue == 0 ? ActiveTime.MaxValue : activeTimeValue;
                // The user's upper bound survives a rebuild only while that filter is set and the
                // bound is nonzero. Otherwise it snaps to the new MaxValue, so the filter spans
                // the full range.
                ActiveTime.MaxFilterValue = ActiveTime.MaxFilterValue == 0 || !ActiveTime.IsFilterSet ? ActiveTime.MaxValue : ActiveTime.MaxFilterValue;

                DialoguesHandled.MinValue = 0;
                DialoguesHandled.MaxValue = dialoguesHandledValue == 0 ? DialoguesHandled.MaxValue : dialoguesHandledValue;
                DialoguesHandled.MaxFilterValue = DialoguesHandled.MaxFilterValue == 0 || !DialoguesHandled.IsFilterSet ? DialoguesHandled.MaxValue : DialoguesHandled.MaxFilterValue;

                DialoguesAcceptedSla1.MinValue = 0;
                DialoguesAcceptedSla1.MaxValue = dialoguesAcceptedSla1 == 0 ? DialoguesAcceptedSla1.MaxValue : dialoguesAcceptedSla1;
                DialoguesAcceptedSla1.MaxFilterValue = DialoguesAcceptedSla1.MaxFilterValue == 0 || !DialoguesAcceptedSla1.IsFilterSet ? DialoguesAcceptedSla1.MaxValue : DialoguesAcceptedSla1.MaxFilterValue;

                DialoguesMissed.MinValue = 0;
                DialoguesMissed.MaxValue = dialoguesMissedValue == 0 ? DialoguesMissed.MaxValue : dialoguesMissedValue;
                DialoguesMissed.MaxFilterValue = DialoguesMissed.MaxFilterValue == 0 || !DialoguesMissed.IsFilterSet ? DialoguesMissed.MaxValue : DialoguesMissed.MaxFilterValue;

                DialoguesQuickDropped.MinValue = 0;
                DialoguesQuickDropped.MaxValue = dialoguesQuickDroppedValue == 0 ? DialoguesQuickDropped.MaxValue : dialoguesQuickDroppedValue;
                DialoguesQuickDropped.MaxFilterValue = DialoguesQuickDropped.MaxFilterValue == 0 || !DialoguesQuickDropped.IsFilterSet ? DialoguesQuickDropped.MaxValue : DialoguesQuickDropped.MaxFilterValue;

                Aht.MinValue = 0;
                Aht.MaxValue = ahtValue == 0 ? Aht.MaxValue : ahtValue;
                Aht.MaxFilterValue = Aht.MaxFilterValue == 0 || !Aht.IsFilterSet ? Aht.MaxValue : Aht.MaxFilterValue;

                Sla.MinValue = 0;
                Sla.MaxValue = 100;
                // Unlike the other statistics, this does not check IsFilterSet, so a nonzero SLA
                // upper bound is kept even when the SLA filter is off.
                Sla.MaxFilterValue = Sla.MaxFilterValue == 0 ? Sla.MaxValue : Sla.MaxFilterValue;

                ActiveTime.PropertyChanged += OnPropertyChanged;
                DialoguesHandled.PropertyChanged += OnPropertyChanged;
                DialoguesAcceptedSla1.PropertyChanged += OnPropertyChanged;
                DialoguesMissed.PropertyChanged += OnPropertyChanged;
                DialoguesQuickDropped.PropertyChanged += OnPropertyChanged;
                Aht.PropertyChanged += OnPropertyChanged;
                Sla.PropertyChanged += OnPropertyChanged;

                foreach (AdvancedStatisticChannelFilterModel channel in Channels)
                {
                    channel.PropertyChanged += OnPropertyChanged;
                }
            }
            catch (Exception ex)
            {
                _log.Error("UpdateFilterTypeViewModels error", ex, nameof(UpdateFilterTypeViewModels));
            }
        }

        /// <summary>
        /// Event handler which is called when a property of a instances of StatisticFilterTypeViewModel and StatisticChannelsFilterModel changes.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Range edits only schedule a refresh. The filter count depends on IsFilterSet, which
            // is handled in its own branch.
            if (args.PropertyName == nameof(AdvancedStatisticTypeViewModel.MinFilterValue) || args.PropertyName == nameof(AdvancedStatisticTypeViewModel.MaxFilterValue))
            {
                RestartCounter();
            }
            else if (args.PropertyName == nameof(AdvancedStatisticTypeViewModel.IsFilterSet))
            {
                RestartFilterCounter();
            }
            else if (args.PropertyName == nameof(AdvancedStatisticChannelFilterModel.IsModalityTypeChecked))
            {
                RestartFilterCounter();

                // The cast assumes the sender is a channel model, which is the type that declares
                // IsModalityTypeChecked.
                AdvancedStatisticChannelFilterModel channel = (AdvancedStatisticChannelFilterModel)sender;

                if (channel.IsModalityTypeChecked)
                {
                    // The Contains checks keep SelectedModalities free of duplicates and restart
                    // the timer only when the set actually changes. A repeated "checked"
                    // notification therefore adds nothing and schedules no refresh.
                    if (!SelectedModalities.Contains(channel.ModalityType))
                    {
                        SelectedModalities.Add(channel.ModalityType);
                        RestartCounter();
                    }
                }
                else
                {
                    if (SelectedModalities.Contains(channel.ModalityType))
                    {
                        SelectedModalities.Remove(channel.ModalityType);
                        RestartCounter();
                    }
                }
            }
        }

        /// <summary>
        /// Event handler which is called when a timer tick has reached 0.
        /// </summary>
        /// <remarks>
        /// 1. Called by user of the component.
        /// 2. DispatcherTimer operates on the Dispatcher.
        /// </remarks>
        private void OnTimerTick(object sender, System.EventArgs e)
        {
            string filterType = SelectedFilterType != null ? SelectedFilterType.ToString() : "None";

            // Stopping the timer first makes it one-shot per restart, so the logging and refresh
            // run once for a burst of edits.
            _timer.Stop();

            _log.Info(nameof(OnTimerTick) + $" - Filter updated!{Environment.NewLine}"
                                          + $" - FilterText: {FilterText}{Environment.NewLine}"
                                          + $" - SelectedFilterType: {filterType}{Environment.NewLine}"
                                          + $" - ActiveTime, Min: {ConvertToTimeSpan(ActiveTime.MinFilterValue)}, Max: {ConvertToTimeSpan(ActiveTime.MaxFilterValue)}{Environment.NewLine}"
                                          + $" - DialoguesHandled, Min: {DialoguesHandled.MinFilterValue}, Max: {DialoguesHandled.MaxFilterValue}{Environment.NewLine}"
                                          + $" - DialoguesAcceptedSla1, Min: {DialoguesAcceptedSla1.MinFilterValue}, Max: {DialoguesAcceptedSla1.MaxFilterValue}{Environment.NewLine}"
                                          + $" - DialoguesQuickDropped, Min: {DialoguesQuickDropped.MinFilterValue}, Max: {DialoguesQuickDropped.MaxFilterValue}{Environment.NewLine}"
                                          + $" - AHT, Min: {ConvertToTimeSpan(Aht.MinFilterValue)}, Max: {ConvertToTimeSpan(Aht.MaxFilterValue)}{Environment.NewLine}"
                                          + $" - SLA, Min: {Sla.MinFilterValue}%, Max: {Sla.MaxFilterValue}%", null, nameof(OnTimerTick));

            // Resolves the overview view model from the default service provider, and
            // GetRequiredService throws if that type is not registered. Refresh makes the
            // collection view re-apply its filter and sorting.
            Ioc.Default.GetRequiredService<AdvancedStatisticsOverviewViewModel>().StatisticsViewSourceV8.View.Refresh();
        }

        /// <summary>
        /// Mehtod for validating given value against current rounded/valid values and recalculating rounded-up value if needed.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        private int CheckAndGetStatisticTypeRoundUpValue(AdvancedStatisticTypeViewModel model, int value, bool isSla = false)
        {
            string multiplier = _multiplier;
            int roundUpValue = 0;
            bool requiresRecalculation = false;
            // Counts the characters of the decimal text, so for a negative value the minus sign
            // also counts.
            var absolutValueLenght = value.ToString().Length;

            // Values of one character (0 to 9) skip rounding and are recorded and returned
            // unchanged.
            if (absolutValueLenght > 1)
            {
                absolutValueLenght--;

                // The divisor becomes 10 to the power (digits − 2): 1 for two-digit values, 10 for
                // three digits, 100 for four. This keeps the two leading digits.
                for (var i = 1; i < absolutValueLenght; i++)
                {
                    multiplier = multiplier.Insert(multiplier.Length, "0");
                }

                var multiplierInt = int.Parse(multiplier);

                requiresRecalculation = true;
                // The returned ceiling is always the next step strictly above the value: 347 gives
                // 350, and an exact 340 also gives 350.
                roundUpValue = multiplierInt - value % multiplierInt + value;

                // The recorded bucket depends on where the remainder falls within the step. From
                // 70% up it rounds up (347 to 350), up to 30% it rounds down (342 or 343 to 340),
                // and in between it snaps to the half step (344 to 346 become 345). With divisor 1
                // the remainder is always 0, so the bucket is the value itself.
                if (value % multiplierInt * 10 >= multiplierInt * 7)
                {
                    value = roundUpValue;
                }
                else if (value % multiplierInt * 10 <= multiplierInt * 3)
                {
                    value -= value % multiplierInt;
                }
                else if (value % multiplierInt != 0)
                {
                    value = multiplierInt / 2 - value % multiplierInt + value;
                }
            }

            // Buckets are matched by exact value. A hit increments that bucket's count, a miss
            // adds a new bucket with count 1, and HighestStatisticsCount tracks the largest count
            // seen.
            AdvancedStatisticTypeCollectionModel statisticCollectionEntry = model.Statistics.FirstOrDefault(x => x.Value == value);

            if (statisticCollectionEntry != null)
            {
                statisticCollectionEntry.Count++;
                model.HighestStatisticsCount = statisticCollectionEntry.Count > model.HighestStatisticsCount ? statisticCollectionEntry.Count : model.HighestStatisticsCount;
            }
            else
            {
                // SLA values above 100 are capped to 100 only when a new bucket is added; for
                // example, a rounded 110 is stored as 100.
                value = isSla && value > 100 ? 100 : value;
                model.Statistics.Add(new AdvancedStatisticTypeCollectionModel { Value = value, Count = 1 });
                model.HighestStatisticsCount = model.HighestStatisticsCount > 1 ? model.HighestStatisticsCount : 1;
            }

            // Multi-digit values return the ceiling computed above, not the recorded bucket, while
            // single-digit values return themselves.
            return requiresRecalculation ? roundUpValue : value;
        }

        /// <summary>
        /// Method for restarting the filter timer.
        /// </summary>
        private void RestartCounter()
        {
            // Calling Stop and then Start resets the 250 ms interval, so each further change
            // pushes the tick back.
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Method for restarting the filter counter.
        /// </summary>
        private void RestartFilterCounter()
        {
            // The count is rebuilt from zero each time. The text filter counts once, and only when
            // text and a filter type are both set. Each range filter with IsFilterSet adds one,
            // and each checked channel adds one, so the total is at most ten with the two
            // channels.
            FilterCounter = 0;
            FilterCounter += !string.IsNullOrEmpty(FilterText) && SelectedFilterType != null ? 1 : 0;
            FilterCounter += ActiveTime.IsFilterSet ? 1 : 0;
            FilterCounter += DialoguesHandled.IsFilterSet ? 1 : 0;
            FilterCounter += DialoguesAcceptedSla1.IsFilterSet ? 1 : 0;
            FilterCounter += DialoguesMissed.IsFilterSet ? 1 : 0;
            FilterCounter += DialoguesQuickDropped.IsFilterSet ? 1 : 0;
            FilterCounter += Aht.IsFilterSet ? 1 : 0;
            FilterCounter += Sla.IsFilterSet ? 1 : 0;

            foreach (AdvancedStatisticChannelFilterModel item in Channels)
            {
                FilterCounter += item.IsModalityTypeChecked ? 1 : 0;
            }
        }

        /// <summary>
        /// Converts from the given seconds to a timespan (format: hh:mm:ss).
        /// </summary>
        private string ConvertToTimeSpan(int value)
        {
            // The value is in seconds; for example, 3725 gives 01:02:05. The hh format shows only
            // the hours component, so 90000 seconds (one day and one hour) prints as 01:00:00.
            return TimeSpan.FromSeconds(double.Parse($"{value}")).ToString(@"hh\:mm\:ss");
        }
    }
}
