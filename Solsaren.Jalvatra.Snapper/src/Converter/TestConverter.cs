/*
 * WPF value converter that returns the bound value unchanged and returns null from ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class TestConverter : MarkupExtension, IValueConverter
    {
        private static TestConverter _instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return value;
            }
            catch (Exception)
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Creates one shared instance on first use, so every XAML reference gets the same
        /// converter.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => _instance ?? (_instance = new TestConverter());
    }
}
