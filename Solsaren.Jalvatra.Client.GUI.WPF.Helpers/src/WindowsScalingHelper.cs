using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers;

/// <summary>
/// The display scaling Windows applies to a visual.
/// </summary>
public static class WindowsScalingHelper
{
    /// <summary>
    /// The factors from device-independent units to pixels of the monitor the visual is shown on,
    /// e.g. 1.5 on both axes at 150 %; a visual not shown yet gets the system scaling.
    /// </summary>
    public static (double ScaleX, double ScaleY) GetDpiScaling(Visual visual)
    {
        var dpi = VisualTreeHelper.GetDpi(visual);
        return (dpi.DpiScaleX, dpi.DpiScaleY);
    }
}
