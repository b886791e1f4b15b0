// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.GridView.DistinctValueViewModel.
using System.ComponentModel;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// One of the distinct values of a column, ticked when rows with it are to be shown.
    /// </summary>
    public class DistinctValueViewModel : INotifyPropertyChanged
    {
        private bool _isActive;

        internal DistinctValueViewModel(object convertedValue)
        {
            ConvertedValue = convertedValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object ConvertedValue { get; }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive)));
            }
        }
    }
}
