/*
 * A content control that exposes tooltip text and an icon path as dependency properties, so a
 * style can display them; the static constructor makes WPF look up a default style keyed by this
 * type instead of ContentControl's.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Controls
{
  public class InformationTooltip : ContentControl
  {
    /// <summary>
    /// Defaults to an empty string, and bindings on it are two-way unless they say otherwise.
    /// </summary>
    public static readonly DependencyProperty TooltipProperty =
      DependencyProperty.Register("Tooltip",
      typeof(string),
      typeof(InformationTooltip),
      new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public string Tooltip
    {
      get { return (string)GetValue(TooltipProperty); }
      set { SetValue(TooltipProperty, value); }
    }

    /// <summary>
    /// Held as a string rather than an image source, and defaults to a pack URI for an image
    /// resource in the controls assembly.
    /// </summary>
    public static readonly DependencyProperty TooltipImageSourceProperty =
      DependencyProperty.Register("TooltipImageSource",
      typeof(string),
      typeof(InformationTooltip),
      new FrameworkPropertyMetadata("pack://application:,,,/Solsaren.Jalvatra.Client.GUI.Controls;component/Images/information_notification_icon.png"));

    public string TooltipImageSource
    {
      get { return (string)GetValue(TooltipImageSourceProperty); }
      set { SetValue(TooltipImageSourceProperty, value); }
    }

    static InformationTooltip()
    {
      // Define default style key
      DefaultStyleKeyProperty.OverrideMetadata(typeof(InformationTooltip), new FrameworkPropertyMetadata(typeof(InformationTooltip)));
    }
  }
}
