/*
 * Holds the bindable display state for one statistic type: its name, a System.Type, a collection
 * of statistic entries, integer bounds with matching filter values, a filter flag and a count.
 * Each setter stores the value and then raises PropertyChanged under the property's own name, so
 * bound views refresh. No setter compares the old and new values, so assigning the same value
 * notifies again. The setters accept any int, so keeping MinFilterValue and MaxFilterValue inside
 * MinValue and MaxValue is left to callers.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Snapper.Model;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class AdvancedStatisticTypeViewModel : ObservableRecipient
    {
        private string _name;
        private bool _isFilterSet;
        private int _minValue;
        private int _minFilterValue ;
        private int _maxValue;
        private int _maxFilterValue;
        private int _highestStatisticsCount;
        private Type _type;
        private ObservableCollection<AdvancedStatisticTypeCollectionModel> _statistics;

        /// <summary>
        /// Sets name and type through the property setters, so PropertyChanged is raised for each
        /// during construction. Statistics starts as an empty collection, never null, so callers
        /// can add entries straight away.
        /// </summary>
        public AdvancedStatisticTypeViewModel(string name, Type type)
        {
            StatisticTypeName = name;
            StatisticType = type;
            Statistics = new ObservableCollection<AdvancedStatisticTypeCollectionModel>();
        }

        /// <summary>
        /// Replacing the whole collection raises PropertyChanged for "Statistics", so bindings move
        /// to the new instance. Adding or removing entries is reported by the collection's own
        /// change events instead.
        /// </summary>
        public ObservableCollection<AdvancedStatisticTypeCollectionModel> Statistics
        {
            get => _statistics;
            set
            {
                _statistics = value;
                this.OnPropertyChanged("Statistics");
            }
        }

        public string StatisticTypeName
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("StatisticTypeName");
            }
        }

        /// <summary>
        /// Only a flag for bindings; the setter does not apply or clear any filtering itself.
        /// </summary>
        public bool IsFilterSet
        {
            get { return _isFilterSet; }
            set
            {
                _isFilterSet = value;
                OnPropertyChanged("IsFilterSet");
            }
        }

        public int MinValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                OnPropertyChanged("MinValue");
            }
        }

        public int MinFilterValue
        {
            get { return _minFilterValue; }
            set
            {
                _minFilterValue = value;
                OnPropertyChanged("MinFilterValue");
            }
        }

        public int MaxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                OnPropertyChanged("MaxValue");
            }
        }

        public int MaxFilterValue
        {
            get { return _maxFilterValue; }
            set
            {
                _maxFilterValue = value;
                OnPropertyChanged("MaxFilterValue");
            }
        }

        public Type StatisticType
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("StatisticType");
            }
        }

        /// <summary>
        /// Stored and announced as given, with no check against the size of Statistics.
        /// </summary>
        public int HighestStatisticsCount
        {
            get { return _highestStatisticsCount;}
            set
            {
                _highestStatisticsCount = value;
                OnPropertyChanged("HighestStatisticsCount");
            }
        }
    }
}
