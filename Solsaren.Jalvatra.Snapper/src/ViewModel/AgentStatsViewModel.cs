using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// Model class for the agent statistics viewmodel.
    /// </summary>
    public class AgentStatsViewModel : ObservableRecipient
    {
        private double _value;
        /// <summary>
        /// Represents color used by the viewmodel.
        /// </summary>
        private Brush _brush;

        /// <summary>
        /// Second brush kept beside Brush; the setter raises change notification for BrushV8 only,
        /// so bindings on Brush are not refreshed by it.
        /// </summary>
        private Brush _brushV8;

        private string _title;

        /// <summary>
        /// Every assignment raises PropertyChanged, even when the new value equals the old one.
        /// </summary>
        public double Value { get { return _value; } set { _value = value; OnPropertyChanged(nameof(Value)); } }
        /// <summary>
        /// Represents color used by the viewmodel.
        /// </summary>
        public Brush Brush
        {
            get
            {
                return this._brush;
            }
            set
            {
                this._brush = value;
                OnPropertyChanged(nameof(Brush));
            }
        }

        /// <summary>
        /// Views bind to this alongside Brush; setting one never changes the other.
        /// </summary>
        public Brush BrushV8
        {
            get
            {
                return this._brushV8;
            }
            set
            {
                this._brushV8 = value;
                OnPropertyChanged(nameof(BrushV8));
            }
        }

        public string Title { get { return _title; } set { _title = value; OnPropertyChanged(nameof(Title)); } }
    }
}
