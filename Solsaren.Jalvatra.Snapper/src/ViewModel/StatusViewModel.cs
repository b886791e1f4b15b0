/*
 * Holds a title, a count and a brush for one status display. Each setter stores its value and
 * raises PropertyChanged under the property's name, with no equality check, so assigning an
 * unchanged value still refreshes bound views.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class StatusViewModel : ObservableRecipient
    {
        #region fields
        private string _title;
        private int _count;
        private SolidColorBrush _color;
        #endregion
        #region constructor
        public StatusViewModel() : base() { }
        #endregion

        #region properties

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                OnPropertyChanged("Count");
            }
        }

        public SolidColorBrush Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }
        #endregion
    }
}
