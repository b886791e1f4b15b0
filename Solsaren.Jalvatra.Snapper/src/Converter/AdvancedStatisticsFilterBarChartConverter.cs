/*
 * Turns three bound numbers into a whole-number bar height for a statistics filter chart, giving
 * 0.0 when any binding is unset, a value cannot be read, or the scale is not positive. The
 * converter is one-way, and XAML markup always receives one shared instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    [ValueConversion(typeof(string), typeof(double))]
    public class AdvancedStatisticsFilterBarChartConverter : MarkupExtension, IMultiValueConverter
    {
        private static AdvancedStatisticsFilterBarChartConverter _instance;

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                foreach (var element in value)
                {
                    // A binding that has no value yet shows up as the UnsetValue sentinel, so its
                    // text is matched here and the bar collapses to zero. A null element throws,
                    // and the catch below turns that into 0.0.
                    if (element.ToString().Equals("{DependencyProperty.UnsetValue}"))
                    {
                        return 0.0;
                    }
                }

                // Parsing uses the current thread culture, not the culture argument. Any parse
                // failure or missing array slot ends in the catch.
                var startRange = double.Parse(value[0].ToString());
                var endRange = double.Parse(value[1].ToString());
                var maxValue = double.Parse(value[2].ToString());

                if (maxValue <= 0)
                    return 0.0;

                // Scales the start value by maxValue / endRange. Example: start 5, end 10, max 200
                // gives 200 / 10 * 5 = 100. An endRange of 0 gives infinity, which is replaced by
                // 0 before rounding.
                var height = maxValue / endRange * startRange;

                return System.Math.Round(double.IsInfinity(height) ? 0 : height, 0);
            }
            catch
            {
                return 0.0;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new AdvancedStatisticsFilterBarChartConverter());
        }
    }
}
