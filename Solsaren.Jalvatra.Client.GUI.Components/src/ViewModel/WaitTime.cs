/*
 * View model for one wait-time entry that keeps its state in a private WaitTimeModel and forwards
 * each property to it, raising a change notification after each write. Value also drives a
 * formatted DisplayValue.
 */
using System.Windows;
using Solsaren.Jalvatra.Client.GUI.Components.Model;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Components.ViewModel
{
    public class WaitTime : NotifyPropertyChangedBase
    {
        readonly WaitTimeModel _model;

        public WaitTime()
        {
            _model = new WaitTimeModel();
            // Set through the property so the line starts Hidden, rather than Visible, the enum's
            // default value.
            LineVisibility = Visibility.Hidden;
        }

        public string Label
        {
            get => _model.Label;
            set
            {
                if (_model == null) return;
                _model.Label = value;
                NotifyPropertyChanged(nameof(Label));
            }
        }

        public int Value
        {
            get => _model.Value;
            set
            {
                if (_model == null) return;
                _model.Value = value;
                NotifyPropertyChanged(nameof(Value));
                // DisplayValue is computed from Value, so it needs its own notification, or
                // bindings to it would keep the old text.
                NotifyPropertyChanged(nameof(DisplayValue));
            }
        }
        /// <summary>
        /// Pads single digits with a leading zero: 7 gives "07", while 42 gives "42".
        /// </summary>
        public string DisplayValue => Value >= 10 ? Value.ToString() : $"0{Value}";

        public int Row
        {
            get => _model.Row;
            set
            {
                if (_model == null) return;
                _model.Row = value;
                NotifyPropertyChanged(nameof(Row));
            }
        }

        public int Column
        {
            get => _model.Column;
            set
            {
                if (_model == null) return;
                _model.Column = value;
                NotifyPropertyChanged(nameof(Column));
            }
        }

        public Visibility LineVisibility
        {
            get => _model.LineVisibility;
            set
            {
                if (_model == null) return;
                _model.LineVisibility = value;
                NotifyPropertyChanged(nameof(LineVisibility));
            }
        }
    }
}
