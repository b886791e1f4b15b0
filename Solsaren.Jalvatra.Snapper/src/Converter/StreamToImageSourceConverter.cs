using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Solsaren.Jalvatra.Snapper.Converter
{
    /// <summary>
    /// Turns a picture stream, such as the user's photo, into an image. A null stream, or one that
    /// holds no picture, gives no image.
    /// </summary>
    [ValueConversion(typeof(Stream), typeof(ImageSource))]
    public class StreamToImageSourceConverter : MarkupExtension, IValueConverter
    {
        private static StreamToImageSourceConverter _instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not Stream stream)
            {
                return null;
            }

            try
            {
                // The stream is read whole at once, so it can be closed or read again by others
                // after this.
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new StreamToImageSourceConverter());
        }
    }
}
