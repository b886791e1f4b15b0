/*
 * Places a slider on a filter chart at a distance along a control's actual height, in proportion
 * to a range's width. A fixed offset from the converter parameter is subtracted unless that would
 * push the position below zero. An unset binding or any parse failure yields 0.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    [ValueConversion(typeof(string), typeof(double))]
    public class AdvancedStatisticsFilterSliderConverter : MarkupExtension, IMultiValueConverter
    {
        private static AdvancedStatisticsFilterSliderConverter _instance;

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

                var startRange = double.Parse(value[0].ToString());
                var endRange = double.Parse(value[1].ToString());
                var maxValue = double.Parse(value[2].ToString());
                // The fourth value is the rendered height of the target element. The converter
                // parameter must be an integer string, so a null or non-integer parameter ends in
                // the catch.
                var actualHeight = double.Parse(value[3].ToString());
                var offset = int.Parse(parameter.ToString());

                // The fraction of maxValue covered by the range. When maxValue is 0 and the range
                // width is not, the division gives infinity, and the next step treats that as 0.
                var range = (endRange - startRange) / maxValue;

                var position =
                    actualHeight * (double.IsInfinity(range) ? 0 : range);

                // Example: start 2, end 6, max 8, height 200 and offset 10 give range 0.5,
                // position 100 and slider 90. With position 5 instead, 5 - 10 is negative, so the
                // unshifted 5 is returned.
                var sliderPosition = position - offset;

                return sliderPosition >= 0 ? sliderPosition : position;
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
            return _instance ?? (_instance = new AdvancedStatisticsFilterSliderConverter());
        }
    }
}
