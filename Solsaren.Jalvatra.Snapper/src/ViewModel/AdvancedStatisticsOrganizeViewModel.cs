/*
 * Drives the organize panel of an advanced statistics view: it switches between the statistics,
 * filter and sort tabs, decides for each row whether it passes the current filter settings, and
 * keeps the sort settings for a two-level set of collection views. Rows arrive either as queue
 * rows that wrap a row view model or as plain personal rows, and Filter unwraps both to the same
 * filter model. Sorting keeps two parallel lists of sort descriptions: one with the
 * "RowViewModel." prefix for queue rows and one with bare names for personal rows. The sort toggle
 * and the direction change keep both lists in step, then RefreshSortingV8 pushes them to the
 * overview's outer view and to each queue's inner view. The overview view model is taken from the
 * service container on first use, so it must be registered before filtering or sorting runs.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System;
using Solsaren.Jalvatra.Snapper.Model;
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class AdvancedStatisticsOrganizeViewModel : ObservableRecipient
    {
        /// <summary>
        /// One logger shared by every instance; Filter uses it to record exceptions that it
        /// swallows.
        /// </summary>
        private static readonly Logger _log = new(nameof(AdvancedStatisticsOrganizeViewModel));
        /// <summary>
        /// Backing field for the lazily resolved overview view model; it stays null until the
        /// AdvancedStatisticsOverviewViewModel property is first read.
        /// </summary>
        private AdvancedStatisticsOverviewViewModel _advancedStatisticsOverviewViewModel;
        #region propoerties
        /// <summary>
        /// SelectedTab command V8
        /// </summary>
        public ICommand OpenTabCommandV8 { get; }
        /// <summary>
        /// SortType command V8
        /// </summary>
        public ICommand SortTypeCommandV8 { get; }
        /// <summary>
        /// Selected direction command V8
        /// </summary>
        public ICommand SortDirectionCommandV8 { get; }
        /// <summary>
        /// Clear filter command V8
        /// </summary>
        public ICommand ClearFilterCommandV8 { get; }

        /// <summary>
        /// Stores sort types
        /// </summary>
        public Dictionary<string, AdvancedStatisticRowSortViewModel> SortTypes { get; private set; }

        /// <summary>
        /// Stores the queue sort descriptions
        /// </summary>
        public List<SortDescription> QueueSortDescriptionList { get; set; }

        /// <summary>
        /// Stores the personal sort descriptions
        /// </summary>
        public List<SortDescription> PersonalSortDescriptionList { get; set; }

        /// <summary>
        /// Filter viewmodel
        /// </summary>
        public AdvancedStatisticsFilterViewModel FilterViewModel { get; }

        private AdvStatisticsTabTypeV8 _selectedTab;
        /// <summary>
        /// Selected tab model v8
        /// </summary>
        public AdvStatisticsTabTypeV8 SelectedTab
        {
            get => _selectedTab;
            set
            {
                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
            }
        }

        private ListSortDirection _selectedSortDirection;
        /// <summary>
        /// Sort direction
        /// </summary>
        public ListSortDirection SelectedSortDirection
        {
            get => _selectedSortDirection;
            set
            {
                _selectedSortDirection = value;
                OnPropertyChanged(nameof(SelectedSortDirection));
            }
        }

        /// <summary>
        /// The view model for advanced statistics overview
        /// </summary>
        protected AdvancedStatisticsOverviewViewModel AdvancedStatisticsOverviewViewModel
        {
            get
            {
                // Resolved once and then cached. GetRequiredService throws if the type is not
                // registered, so the first Filter or refresh call fails if registration is
                // missing.
                _advancedStatisticsOverviewViewModel ??= Ioc.Default.GetRequiredService<AdvancedStatisticsOverviewViewModel>();
                return _advancedStatisticsOverviewViewModel;
            }
        }
        #endregion properties

        /// <summary>
        /// Constructor
        /// </summary>
        public AdvancedStatisticsOrganizeViewModel()
        {
            FilterViewModel = new AdvancedStatisticsFilterViewModel();
            // Each command is bound to a private handler below. The sort type command receives the
            // CheckBox itself because the handler reads its Tag and sets its IsChecked.
            OpenTabCommandV8 = new RelayCommand<AdvStatisticsTabTypeV8>(OpenTabActionV8);
            SortDirectionCommandV8 = new RelayCommand<string>(SortDirectionActionV8);
            SortTypeCommandV8 = new RelayCommand<CheckBox>(SortTypeActionV8);
            ClearFilterCommandV8 = new RelayCommand(ClearFilterActionV8);

            // Each key is a row property name. SortTypeActionV8 uses the key from a checkbox Tag
            // both to look up this dictionary and to build the sort property path, so the keys
            // must match the property names. Only "Skill" starts enabled, which matches the single
            // default sort description built below.
            SortTypes = new Dictionary<string, AdvancedStatisticRowSortViewModel>()
            {
                { "Skill", new AdvancedStatisticRowSortViewModel(GetResource("AdvStatistics_Skill"), true) },
                { "DialoguesMissedV8", new AdvancedStatisticRowSortViewModel(GetResource("AdvStatistics_Missed"), false) },
                { "ActiveTime", new AdvancedStatisticRowSortViewModel(GetResource("AdvStatistics_ActiveTime"), false) },
                { "DialoguesQuickDroppedV8", new AdvancedStatisticRowSortViewModel(GetResource("AdvStatistics_Missed") + " < 0", false) },
                { "DialoguesHandledV8", new AdvancedStatisticRowSortViewModel(GetResource("AdvStatistics_Accepted"), false) },
                { "Aht", new AdvancedStatisticRowSortViewModel(GetResource("AdvStatistics_Aht"), false) },
                { "DialoguesAcceptedSla1V8", new AdvancedStatisticRowSortViewModel(GetResource("AdvStatistics_Accepted") + " < 0", false) },
                { "Sla", new AdvancedStatisticRowSortViewModel(GetResource("AdvStatistics_Sla"), false) },
            };

            // The queue list gets the "RowViewModel." prefix, giving "RowViewModel.Skill", because
            // queue rows expose their statistics through that wrapped view model. The personal
            // list gets plain "Skill".
            QueueSortDescriptionList = GetDefaultSortDescriptions(nameof(AdvancedStatisticRowQueueViewModel.RowViewModel) + ".");
            PersonalSortDescriptionList = GetDefaultSortDescriptions();

            // The two default lists already use Ascending, so this keeps SelectedSortDirection
            // consistent with them. The equality check in SortDirectionActionV8 relies on that.
            SelectedSortDirection = ListSortDirection.Ascending;
        }

        #region general commands
        /// <summary>
        /// Update sort type
        /// </summary>
        internal void UpdateSortType(string key, string headerName)
        {
            // Unknown keys are ignored, so renaming a header never adds a new sort type.
            if (SortTypes.ContainsKey(key))
            {
                SortTypes[key].Header = headerName;
            }
        }

        /// <summary>
        /// Filter method of statistics results
        /// </summary>
        internal bool Filter(object row)
        {
            try
            {
                bool isQueue = false;

                // While the overview's cancellation token is signalled, every row is rejected
                // before its data is touched.
                if (AdvancedStatisticsOverviewViewModel.CTS.IsCancellationRequested)
                {
                    return false;
                }

                AdvancedStatisticRowViewModel rowVm;
                // The test is on the exact type, so a subclass of the queue row would fall into
                // the cast below and be treated as a personal row.
                if (row.GetType() == typeof(AdvancedStatisticRowQueueViewModel))
                {
                    var queuerow = (AdvancedStatisticRowQueueViewModel)row;
                    rowVm = queuerow.RowViewModel;
                    isQueue = true;
                }
                else
                {
                    rowVm = (AdvancedStatisticRowViewModel)row;
                }

                AdvancedStatisticRowFilterModel filtermodel = rowVm.FilterModelV8;

                // A row with no filter model is always hidden.
                if (filtermodel == null)
                {
                    return false;
                }

                // Every bound is inclusive. A row passes only if each of its seven values lies
                // within [MinFilterValue, MaxFilterValue]. For example, with an Aht range of 0 to
                // 300, rows with an Aht of 0 and of 300 both pass and 301 fails.
                if (FilterViewModel.ActiveTime.MinFilterValue <= filtermodel.ActiveTime &&
                    FilterViewModel.ActiveTime.MaxFilterValue >= filtermodel.ActiveTime &&
                    FilterViewModel.DialoguesHandled.MinFilterValue <= filtermodel.DialoguesHandled &&
                    FilterViewModel.DialoguesHandled.MaxFilterValue >= filtermodel.DialoguesHandled &&
                    FilterViewModel.DialoguesAcceptedSla1.MinFilterValue <= filtermodel.DialoguesAcceptedSla1 &&
                    FilterViewModel.DialoguesAcceptedSla1.MaxFilterValue >= filtermodel.DialoguesAcceptedSla1 &&
                    FilterViewModel.DialoguesMissed.MinFilterValue <= filtermodel.DialoguesMissed &&
                    FilterViewModel.DialoguesMissed.MaxFilterValue >= filtermodel.DialoguesMissed &&
                    FilterViewModel.DialoguesQuickDropped.MinFilterValue <= filtermodel.DialoguesQuickDropped &&
                    FilterViewModel.DialoguesQuickDropped.MaxFilterValue >= filtermodel.DialoguesQuickDropped &&
                    FilterViewModel.Aht.MinFilterValue <= filtermodel.Aht &&
                    FilterViewModel.Aht.MaxFilterValue >= filtermodel.Aht &&
                    FilterViewModel.Sla.MinFilterValue <= filtermodel.Sla &&
                    FilterViewModel.Sla.MaxFilterValue >= filtermodel.Sla
                    )
                {
                    // Starts true so that, with no text filter selected, only the range and
                    // channel checks decide the result.
                    bool returnValue = true;

                    if (FilterViewModel.SelectedFilterType.HasValue)
                    {
                        AdvStatisticsFilterTypeV8? type =
                            FilterViewModel.FilterTypes.FirstOrDefault(x => x == FilterViewModel.SelectedFilterType);
                        if (type.HasValue)
                        {
                            // Once a filter type is chosen, a row is rejected unless a case below
                            // sets the result back to true. A type with no case in the switch
                            // therefore hides every row.
                            returnValue = false;
                            switch (type.Value)
                            {
                                case AdvStatisticsFilterTypeV8.Skill:
                                    // For a personal row, a skill that does not match still
                                    // passes the text filter, so the skill text filter only
                                    // narrows queue rows; the channel check still applies.
                                    if (filtermodel.Skill.ToLower().Contains(FilterViewModel.FilterText.ToLower()))
                                    {
                                        returnValue = true;
                                    }
                                    else if (!isQueue)
                                    {
                                        returnValue = true;
                                    }
                                    break;
                                case AdvStatisticsFilterTypeV8.Agent:
                                    // The agent text filter mirrors the skill case: a queue row
                                    // whose agent name does not match still passes the text
                                    // filter, so this filter only narrows personal rows; the
                                    // channel check still applies.
                                    if (filtermodel.AgentDisplayNameV8.ToLower().Contains(FilterViewModel.FilterText.ToLower()))
                                    {
                                        returnValue = true;
                                    }
                                    else if (isQueue)
                                    {
                                        returnValue = true;
                                    }
                                    break;
                            }
                        }
                    }

                    // An empty channel selection means no channel filter. Otherwise the row's
                    // modality must be one of the selected ones, and the text filter result must
                    // also be true.
                    if (FilterViewModel.SelectedModalities.Count > 0)
                    {
                        return FilterViewModel.SelectedModalities.Any(x => x == filtermodel.ModalityType) && returnValue;
                    }
                    else
                    {
                        return returnValue;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                _log.Error("Filter error", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns a new list on each call, so the queue and personal lists never share an
        /// instance. The path is prepended to "Skill", which makes the result the single ascending
        /// Skill sort.
        /// </summary>
        internal List<SortDescription> GetDefaultSortDescriptions(string path = "")
        {
            return new List<SortDescription> {
                new SortDescription(path + "Skill", ListSortDirection.Ascending),
            };
        }
        #endregion general commands

        #region commands
        /// <summary>
        /// Open tab action V8
        /// </summary>
        /// <param name="tab"></param>
        private void OpenTabActionV8(AdvStatisticsTabTypeV8 tab)
        {
            // Filter and Sort act as toggles. Choosing the tab that is already open returns to
            // Statistics. For example, pressing Sort twice moves Statistics to Sort and then back
            // to Statistics. Any other value selects Statistics.
            switch (tab)
            {
                case AdvStatisticsTabTypeV8.Filter:
                    if (SelectedTab != AdvStatisticsTabTypeV8.Filter)
                    {
                        SelectedTab = AdvStatisticsTabTypeV8.Filter;
                    }
                    else
                    {
                        SelectedTab = AdvStatisticsTabTypeV8.Statistics;
                    }

                    break;
                case AdvStatisticsTabTypeV8.Sort:
                    if (SelectedTab != AdvStatisticsTabTypeV8.Sort)
                    {
                        SelectedTab = AdvStatisticsTabTypeV8.Sort;
                    }
                    else
                    {
                        SelectedTab = AdvStatisticsTabTypeV8.Statistics;
                    }

                    break;
                default:
                    SelectedTab = AdvStatisticsTabTypeV8.Statistics;
                    break;
            }
        }

        /// <summary>
        /// Sort direction change
        /// </summary>
        /// <param name="direction"></param>
        private void SortDirectionActionV8(string direction)
        {
            // The parse result is ignored. If the string cannot be parsed, sortDirection is left
            // at the enum's default, Ascending.
            System.Enum.TryParse(direction, out ListSortDirection sortDirection);

            // Returns early when nothing changes, which skips rebuilding the lists and refreshing
            // the views.
            if (SelectedSortDirection == sortDirection)
            {
                return;
            }

            SelectedSortDirection = sortDirection;

            // SortDescription is immutable, so each entry is replaced rather than edited. All
            // entries share one direction afterwards. Remove in SortTypeActionV8 depends on this,
            // because a description matches only when both its name and its direction are equal.
            for (int i = 0; i < QueueSortDescriptionList.Count; i++)
            {
                QueueSortDescriptionList[i] = new SortDescription(QueueSortDescriptionList[i].PropertyName, SelectedSortDirection);
            }

            for (int i = 0; i < PersonalSortDescriptionList.Count; i++)
            {
                PersonalSortDescriptionList[i] = new SortDescription(PersonalSortDescriptionList[i].PropertyName, SelectedSortDirection);
            }

            RefreshSortingV8();
        }

        /// <summary>
        /// Sort type change
        /// </summary>
        private void SortTypeActionV8(CheckBox checkbox)
        {
            // The Tag must hold one of the SortTypes keys. An unknown tag throws
            // KeyNotFoundException, and a null Tag throws before the lookup.
            string tagString = checkbox.Tag.ToString();
            var type = SortTypes[tagString];
            // The state is flipped from the stored IsEnabled rather than read from the checkbox.
            // The checkbox is then set explicitly so it shows the stored state.
            bool isChecked = !type.IsEnabled;
            type.IsEnabled = isChecked;

            checkbox.IsChecked = isChecked;

            // For example, the tag "Aht" produces "RowViewModel.Aht" for the queue list and "Aht"
            // for the personal list. Both use the current direction so they equal the entries
            // already in the lists.
            var queuesortdes = new SortDescription($"{nameof(AdvancedStatisticRowQueueViewModel.RowViewModel)}.{tagString}", SelectedSortDirection);
            var personalsortdes = new SortDescription(tagString, SelectedSortDirection);

            if (isChecked)
            {
                // New keys are appended, so the order of the list is the sort priority. The first
                // checked key, Skill by default, stays the primary sort and later keys only break
                // ties.
                QueueSortDescriptionList.Add(queuesortdes);
                PersonalSortDescriptionList.Add(personalsortdes);
            }
            else
            {
                // This works because every stored entry has the current direction. An entry with a
                // different direction would not match and would stay in the list.
                QueueSortDescriptionList.Remove(queuesortdes);
                PersonalSortDescriptionList.Remove(personalsortdes);
            }

            RefreshSortingV8();
        }

        /// <summary>
        /// Refresh sorting V8
        /// </summary>
        private void RefreshSortingV8()
        {
            // The outer view sorts queue rows by the prefixed descriptions. Each queue's personal
            // rows live in their own view, which the loop below sorts separately.
            CollectionViewSourceModel statvs = AdvancedStatisticsOverviewViewModel.StatisticsViewSourceV8;
            // Clearing first replaces the descriptions rather than adding to them, so repeated
            // refreshes never build up duplicates.
            statvs.View.SortDescriptions.Clear();
            foreach (SortDescription desc in QueueSortDescriptionList)
            {
                statvs.View.SortDescriptions.Add(desc);
            }
            // Every item of the outer source collection is cast to a queue row, so any other item
            // type throws here.
            foreach (AdvancedStatisticRowQueueViewModel queuevm in statvs.View.SourceCollection)
            {
                queuevm.PersonalRowCollectionViewSource.View.SortDescriptions.Clear();
                foreach (SortDescription desc in PersonalSortDescriptionList)
                {
                    queuevm.PersonalRowCollectionViewSource.View.SortDescriptions.Add(desc);
                }
                // Each personal view is refreshed explicitly after its descriptions are replaced.
                queuevm.PersonalRowCollectionViewSource.View.Refresh();
            }
        }

        /// <summary>
        /// Resets every filter setting: it clears the text filter and channel selection and widens
        /// each range to its full bounds, so the range checks in Filter accept any value between
        /// MinValue and MaxValue.
        /// </summary>
        private void ClearFilterActionV8()
        {
            FilterViewModel.FilterText = string.Empty;
            FilterViewModel.SelectedFilterType = null;
            FilterViewModel.SelectedModalities.Clear();
            FilterViewModel.ActiveTime.MinFilterValue = FilterViewModel.ActiveTime.MinValue;
            FilterViewModel.ActiveTime.MaxFilterValue = FilterViewModel.ActiveTime.MaxValue;
            FilterViewModel.DialoguesHandled.MinFilterValue = FilterViewModel.DialoguesHandled.MinValue;
            FilterViewModel.DialoguesHandled.MaxFilterValue = FilterViewModel.DialoguesHandled.MaxValue;
            FilterViewModel.DialoguesAcceptedSla1.MinFilterValue = FilterViewModel.DialoguesAcceptedSla1.MinValue;
            FilterViewModel.DialoguesAcceptedSla1.MaxFilterValue = FilterViewModel.DialoguesAcceptedSla1.MaxValue;
            FilterViewModel.DialoguesMissed.MinFilterValue = FilterViewModel.DialoguesMissed.MinValue;
            FilterViewModel.DialoguesMissed.MaxFilterValue = FilterViewModel.DialoguesMissed.MaxValue;
            FilterViewModel.DialoguesQuickDropped.MinFilterValue = FilterViewModel.DialoguesQuickDropped.MinValue;
            FilterViewModel.DialoguesQuickDropped.MaxFilterValue = FilterViewModel.DialoguesQuickDropped.MaxValue;
            FilterViewModel.Aht.MinFilterValue = FilterViewModel.Aht.MinValue;
            FilterViewModel.Aht.MaxFilterValue = FilterViewModel.Aht.MaxValue;
            FilterViewModel.Sla.MinFilterValue = FilterViewModel.Sla.MinValue;
            FilterViewModel.Sla.MaxFilterValue = FilterViewModel.Sla.MaxValue;

            // The channel checkboxes are unchecked separately from SelectedModalities.Clear above,
            // so both the channel list and the selection are emptied.
            foreach (AdvancedStatisticChannelFilterModel channel in FilterViewModel.Channels)
            {
                channel.IsModalityTypeChecked = false;
            }
        }
        #endregion commands

        #region private methods
        /// <summary>
        /// Get resource
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetResource(string key)
        {
            // The lookup uses the current UI culture. ResourceManager.GetString returns null for a
            // missing key, so a header built with " < 0" would then show only that suffix.
            return Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
        #endregion private methods
    }
}
