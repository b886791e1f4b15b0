using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Snapper.Enum;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// Model class for the diagram viewmodel. It contains the logic to calculate value.
    /// It can be inherited when more advanced logic is needed for calculating the value.
    /// </summary>
    public class DiagramViewModel : ObservableRecipient
    {
        /// <summary>
        /// Represents color used by the viewmodel.
        /// </summary>
        private Brush _brush;

        private Brush _brushv8;
        /// <summary>
        /// Represents informations like title for diagram.
        /// </summary>
        private string _title;
        /// <summary>
        /// Represents template for diagram icon.
        /// </summary>
        private ControlTemplate _iconTemplate;

        public DiagramViewModel()
        {
            // Both sets start empty, so MaxValue and Value read 0 until callers fill them; an
            // empty set never throws.
            MaxValueSet = new Dictionary<ExtendedModalityType, double>();
            ValueSet = new Dictionary<ExtendedModalityType, double>();
        }

        /// <summary>
        /// The max value is necessary to calculate percentage in the diagram.
        /// </summary>
        public double MaxValue
        {
            get
            {
                double maxValue = 0;

                // Summed over a snapshot copy so a caller changing the dictionary mid-loop does
                // not break enumeration. Example: 10 and 5 give a maximum of 15.
                foreach (KeyValuePair<ExtendedModalityType, double> kvp in MaxValueSet.ToList())
                {
                    maxValue += kvp.Value;
                }
                return maxValue;
            }
            set
            {
                // The setter ignores the assigned value; assigning anything only makes bindings
                // re-read the sum of MaxValueSet.
                OnPropertyChanged(nameof(MaxValue));
            }
        }

        public Dictionary<ExtendedModalityType, double> MaxValueSet { get; set; }


        /// <summary>
        /// Contaning the actual values changing during runtime, and used for displaying.
        /// </summary>
        public double Value
        {
            get
            {
                double value = 0;
                // Only strictly positive entries count, so zero or negative entries still add to
                // the sum but do not lower the average.
                int modalitiesWithValues = 0;
                foreach (KeyValuePair<ExtendedModalityType, double> kvp in ValueSet.ToList())
                {
                    value += kvp.Value;
                    if (kvp.Value > 0)
                        modalitiesWithValues++;
                }
                if (InfoType == DiagramInfoType.Percentage)
                {
                    // For percentages the result is the mean over modalities that have a value.
                    // Example: 80 and 60 with a zero third entry give 140 / 2 = 70. With one or no
                    // positive entry the plain sum is returned.
                    if (modalitiesWithValues > 1)
                    {
                        value /= modalitiesWithValues;
                    }
                }
                return value;
            }
            set
            {
                // Like MaxValue, the assigned value is discarded; this only raises a change
                // notification so the computed getter is read again.
                OnPropertyChanged(nameof(Value));
            }
        }
        public Dictionary<ExtendedModalityType, double> ValueSet { get; set; }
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

        public Brush BrushV8
        {
            get
            {
                return this._brushv8;
            }
            set
            {
                this._brushv8 = value;
                OnPropertyChanged(nameof(BrushV8));
            }
        }

        /// <summary>
        /// Represents information inside the diagram, especially for values with format time span or percentage.
        /// </summary>
        public string Info
        {
            get
            {
                // Same aggregation as Value, repeated here so Info formats exactly the number the
                // diagram shows.
                double value = 0;
                int modalitiesWithValues = 0;
                foreach (KeyValuePair<ExtendedModalityType, double> kvp in ValueSet.ToList())
                {
                    value += kvp.Value;
                    if (kvp.Value > 0)
                        modalitiesWithValues++;
                }
                if (InfoType == DiagramInfoType.Percentage)
                {
                    if (modalitiesWithValues > 1)
                    {
                        value /= modalitiesWithValues;
                    }
                }
                switch (InfoType)
                {
                    case DiagramInfoType.Number:
                        return value.ToString();
                    case DiagramInfoType.Percentage:
                        return value.ToString() + "%";
                    case DiagramInfoType.Time:
                        // Zero is returned as a fixed string before any TimeSpan formatting.
                        if (value == 0)
                        {
                            return "00:00:00";
                        }
                        TimeSpan timespan = TimeSpan.FromSeconds(value);
                        // The hh format wraps at one day, so from 86400 seconds upward hours are
                        // counted by hand. Example: 90061 seconds gives 25 hours, and ":01:01" is
                        // taken from the formatted "01:01:01", producing "25:01:01".
                        if (value >= 24* 60 * 60)
                        {
                            var hours = Math.Floor(value / 60 / 60);
                            string minutesAndSeconds = timespan.ToString(@"hh\:mm\:ss");
                            // Keeps everything from the first colon on, so the wrapped hour digits
                            // are dropped and only ":mm:ss" is appended.
                            minutesAndSeconds = minutesAndSeconds.Substring(minutesAndSeconds.IndexOf(':'));

                            return $@"{hours}{minutesAndSeconds}";
                        }
                        else
                        {
                            return timespan.ToString(@"hh\:mm\:ss");
                        }
                    default:
                        return value.ToString();
                }
            }
            set
            {
                // The assigned string is discarded; this only notifies the view to re-read the
                // computed text.
                OnPropertyChanged(nameof(Info));
            }


        }

        public Dictionary<ExtendedModalityType, String> InfoSet { get; set; }
        /// <summary>
        /// Represents informations like title for diagram.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        /// <summary>
        /// Represents template for diagram icon.
        /// </summary>
        public ControlTemplate IconTemplate
        {
            get
            {
                return _iconTemplate;
            }
            set
            {
                _iconTemplate = value;
                OnPropertyChanged(nameof(IconTemplate));
            }
        }
        /// <summary>
        /// Represents what kind of showed value, it must be like only number, percentage,
        /// or time stamp.
        /// </summary>
        public DiagramInfoType InfoType { get; set; }

        /// <summary>
        /// Updates the values.
        /// </summary>
        public void UpdateValues()
        {
            // These assignments do not reset anything; each only raises PropertyChanged so the
            // bound diagram re-reads values from the dictionaries.
            MaxValue = 0;
            Value = 0;
            Info = string.Empty;
        }
    }
}
