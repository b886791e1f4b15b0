// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.GridView.FilterDescriptorViewModel.
using System.ComponentModel;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A value filter of a column: how to compare and with what. It has no value at first.
    /// </summary>
    public class FilterDescriptorViewModel : INotifyPropertyChanged
    {
        private FilterOperator _operator;
        private object _value = OperatorValueFilterDescriptorBase.UnsetValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public FilterOperator Operator
        {
            get => _operator;
            set
            {
                if (_operator == value)
                {
                    return;
                }

                _operator = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Operator)));
            }
        }

        public object Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                {
                    return;
                }

                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}
