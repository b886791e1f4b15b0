using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Solsaren.Jalvatra.Client.GUI.Controls
{
  /// <summary>
  /// A whole number typed in or stepped by one with the up and down buttons of the template. Its
  /// values are times and intervals, so it never goes below 0. Both parts are optional.
  /// </summary>
  [TemplatePart(Name = "PART_UpButton", Type = typeof(ButtonBase))]
  [TemplatePart(Name = "PART_DownButton", Type = typeof(ButtonBase))]
  public class NumericUpDown : Control
  {
    /// <summary>
    /// Binds two-way by default, so a settings value bound to it is written back on every step.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
      DependencyProperty.Register("Value",
      typeof(int),
      typeof(NumericUpDown),
      new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

    public int Value
    {
      get { return (int)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    private ButtonBase _upButton;
    private ButtonBase _downButton;

    /// <summary>
    /// Makes the theme style keyed on this type supply the default template.
    /// </summary>
    static NumericUpDown()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Unhook the buttons of the previous template, so one click never steps twice.
      if (_upButton != null)
      {
        _upButton.Click -= OnUpClick;
      }

      if (_downButton != null)
      {
        _downButton.Click -= OnDownClick;
      }

      _upButton = GetTemplateChild("PART_UpButton") as ButtonBase;
      _downButton = GetTemplateChild("PART_DownButton") as ButtonBase;

      if (_upButton != null)
      {
        _upButton.Click += OnUpClick;
      }

      if (_downButton != null)
      {
        _downButton.Click += OnDownClick;
      }
    }

    private void OnUpClick(object sender, RoutedEventArgs e)
    {
      if (Value < int.MaxValue)
      {
        Value++;
      }
    }

    /// <summary>
    /// At 0 a step down keeps 0.
    /// </summary>
    private void OnDownClick(object sender, RoutedEventArgs e)
    {
      Value--;
    }

    private static object CoerceValue(DependencyObject d, object baseValue)
    {
      return Math.Max(0, (int)baseValue);
    }
  }
}
