/*
 * Turns several integer bindings into a percentage. The first value is the total, and all the
 * others are added up as the part. Unset bindings and any failure give 0.0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Solsaren.Jalvatra.Snapper.Converter

{
    [ValueConversion(typeof(string), typeof(double))]
    public class AdvancedStatisticsInfoConverter : MarkupExtension, IMultiValueConverter
    {
        private static AdvancedStatisticsInfoConverter _instance;

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                foreach (var element in value)
                {
                    if (element.ToString().Equals("{DependencyProperty.UnsetValue}"))
                    {
                        return 0.0;
                    }
                }

                // Cast<int> only unboxes, so every binding must already be an int. A long, a
                // string or any other type throws, and the catch returns 0.0.
                var values = value.Cast<int>().ToArray();

                var maxValue = values[0];
                var sum = 0;

                for (var i = 1; i < values.Length; ++i)
                {
                    sum += values[i];
                }

                // The int sum divided by a float is floating-point division. Example: values 50,
                // 10, 15 give 25 / 50 * 100 = 50. A zero first value gives an infinite result, or
                // NaN if the sum is also zero, rather than 0.
                return (double)(sum / float.Parse(maxValue.ToString()) * 100);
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
            return _instance ?? (_instance = new AdvancedStatisticsInfoConverter());
        }
    }
}
