/*
 * Multi-value WPF converter that shows only the leading items of a collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    [ValueConversion(typeof(string), typeof(double))]
    public class UCCItemVisibilityConverter : MarkupExtension, IMultiValueConverter
    {
        enum Parameters
        {
            Normal,
            Inverted
        }

        private static UCCItemVisibilityConverter _instance;

        /// <summary>
        /// Expects value[0] to be the item, value[1] its ObservableCollection, value[2] a mode
        /// name, and parameter the limit as a string. Example with parameter "3": in Normal mode
        /// indices 0 to 3 are Visible and index 4 is Collapsed, and Inverted swaps this. A null
        /// mode means Normal. An item not in the collection has index -1, so it is Visible in
        /// Normal mode. Any cast or parse failure gives Visible.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int maxResultItems = int.Parse((string)parameter);
                UccViewModel item = (UccViewModel)value[0];
                ObservableCollection<UccViewModel> collection = (ObservableCollection<UccViewModel>)value[1];

                var paramString = System.Enum.Parse(typeof(Parameters), (string)value[2] ?? Parameters.Normal.ToString());
                if ((Parameters)paramString == Parameters.Inverted)
                    return collection.IndexOf(item) > maxResultItems ? Visibility.Visible : Visibility.Collapsed;
                else
                    return collection.IndexOf(item) > maxResultItems ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception)
            {
                return Visibility.Visible;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) =>
            _instance ?? (_instance = new UCCItemVisibilityConverter());
    }
}
