using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.Components
{
    /// <summary>
    /// Reads the strings of this library and the colours of the application's theme.
    /// </summary>
    public static class ResourceService
    {
        /// <summary>
        /// The string of this library under the key, in the given culture or the nearest one that
        /// has it; null for an unknown key.
        /// </summary>
        public static string GetResource(string key, CultureInfo culture)
        {
            return Properties.Resources.ResourceManager.GetString(key, culture);
        }

        /// <summary>
        /// A new brush of the colour the application's resources hold under the key, as a Color or
        /// a SolidColorBrush; the given colour when there is no application or no such resource.
        /// A new brush each call, so a caller may change it without touching the theme.
        /// </summary>
        public static SolidColorBrush GetResource(string key, Color defaultColor)
        {
            var color = Application.Current?.TryFindResource(key) switch
            {
                Color resourceColor => resourceColor,
                SolidColorBrush resourceBrush => resourceBrush.Color,
                _ => defaultColor
            };

            return new SolidColorBrush(color);
        }
    }
}
