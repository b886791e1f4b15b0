/*
 * WPF converter that reports whether a TimeSpan is longer than a limit in seconds given as the
 * converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class WrapupTotalConverter : MarkupExtension, IValueConverter
    {
        private static WrapupTotalConverter _instance;

        /// <summary>
        /// Example with parameter "60": 90 seconds gives true, and exactly 60 gives false. A value
        /// that is not a TimeSpan, or a parameter that is not an integer, gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                var totalSeconds = ((TimeSpan)value).TotalSeconds;
                int wrapupTimeLimit = int.Parse((string)parameter);
                return totalSeconds > wrapupTimeLimit;

            }
            catch (Exception)
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// One shared instance, created on first use.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) =>
            _instance ?? (_instance = new WrapupTotalConverter());
    }
}
