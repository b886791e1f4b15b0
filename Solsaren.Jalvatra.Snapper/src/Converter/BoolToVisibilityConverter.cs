/*
 * Maps a bool to Visible or Collapsed. The converter parameter "Inverted" swaps the mapping, and a
 * null parameter means normal. A value that is not a bool, or a parameter that does not parse,
 * gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    [ValueConversion(typeof(bool), typeof(Visibility))]

    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static BoolToVisibilityConverter _instance;

        /// <summary>
        /// Names accepted as the converter parameter. Enum.Parse without the ignore-case flag
        /// matches case-sensitively, so "inverted" fails and falls into the catch.
        /// </summary>
        private enum Parameters
        {
            Normal,
            Inverted
        }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            try
            {
                var flag = (bool)value;
                // A parameter that is not a string fails the cast and lands in the catch, which
                // shows the element.
                var direction = (Parameters)System.Enum.Parse(typeof(Parameters), (string)parameter ?? Parameters.Normal.ToString());
                if (direction == Parameters.Inverted)
                {
                    return !flag ? Visibility.Visible : Visibility.Collapsed;
                }
                return flag ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Every markup use shares one lazily created instance, held in the static field.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new BoolToVisibilityConverter());
        }
    }
}
