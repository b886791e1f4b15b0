/*
 * Holds the header text and enabled flag of one sort option. Both setters raise change
 * notification on every assignment, even when the value is unchanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class AdvancedStatisticRowSortViewModel : ObservableRecipient
    {
        #region Fields
        private string _header;
        private bool _isEnabled;
        #endregion

        #region Properties
        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        #endregion

        public AdvancedStatisticRowSortViewModel(string header, bool isEnabled)
        {
            // The constructor assigns through the properties rather than the fields, so
            // notifications are raised, although nothing can be subscribed yet.
            Header = header;
            IsEnabled = isEnabled;
        }
    }
}
