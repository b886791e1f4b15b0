using System.ComponentModel;

namespace Solsaren.Jalvatra.Generic
{
    /// <summary>
    /// Base of the bindable models: raises PropertyChanged for the property name given.
    /// </summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
