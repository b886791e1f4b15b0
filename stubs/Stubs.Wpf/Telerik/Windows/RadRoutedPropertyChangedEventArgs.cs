// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.RadRoutedPropertyChangedEventArgs<T>.
using System.Windows;

namespace Telerik.Windows
{
    /// <summary>
    /// The old and new value of a property that changed, as Telerik controls report it.
    /// </summary>
    public class RadRoutedPropertyChangedEventArgs<T> : RoutedPropertyChangedEventArgs<T>
    {
        public RadRoutedPropertyChangedEventArgs(T oldValue, T newValue) : base(oldValue, newValue)
        {
        }
    }
}
