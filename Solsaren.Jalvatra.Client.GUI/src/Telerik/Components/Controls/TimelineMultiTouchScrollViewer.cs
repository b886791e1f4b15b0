/*
 * Adds previous and next buttons to the touch scroll viewer that scroll the timeline horizontally
 * with a 0.4 second animation. The buttons come from template parts and are bound to per-instance
 * routed commands, which the viewer handles through its own CommandBindings. A right click on
 * either button jumps to the start or the end. ScrollViewer's HorizontalOffset is read-only, so
 * the animation targets HorizontalOffsetMirror instead, whose change callback scrolls to each
 * animated value. Scroll changes enable or disable the buttons at the two ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Solsaren.Jalvatra.Client.GUI.Components.Controls;
using static System.TimeSpan;

namespace Solsaren.Jalvatra.Client.GUI.Telerik.Components.Controls
{
  [TemplatePart(Name = "PART_PreviousButton", Type = typeof(Button))]
  [TemplatePart(Name = "PART_NextButton", Type = typeof(Button))]
  public class TimelineMultiTouchScrollViewer : MultiTouchScrollViewer
  {
    /// <summary>
    /// Created per instance, so the bindings added in AttachCommands answer only this viewer's own
    /// buttons.
    /// </summary>
    private readonly System.Windows.Input.RoutedUICommand _previousCommand =
            new(
                    "PreviousScroll",
                    "PreviousScroll",
                    typeof(MultiTouchScrollViewer));

    private readonly System.Windows.Input.RoutedUICommand _nextCommand =
            new(
                    "NextScroll",
                    "NextScroll",
                    typeof(MultiTouchScrollViewer));

    private Button _previousButton;

    private Button _nextButton;

    public double HorizontalOffsetMirror
    {
      get => (double)GetValue(HorizontalOffsetMirrorProperty);
      set => SetValue(HorizontalOffsetMirrorProperty, value);
    }

    /// <summary>
    /// Writing this property, directly or through an animation, calls ScrollToHorizontalOffset with
    /// the new value. It does not follow scrolling done by other means.
    /// </summary>
    public static readonly DependencyProperty HorizontalOffsetMirrorProperty =
        DependencyProperty.Register(
                "HorizontalOffsetMirror",
                typeof(double),
                typeof(MultiTouchScrollViewer),
                new PropertyMetadata(0.0, OnHorizontalOffsetChanged));

    private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is MultiTouchScrollViewer target)
      {
        target.ScrollToHorizontalOffset((double)e.NewValue);
      }
    }

    public Style TimelineScrollButtonStyle
    {
      get => (Style)GetValue(TimelineScrollButtonStyleProperty);
      set => SetValue(TimelineScrollButtonStyleProperty, value);
    }

    public static readonly DependencyProperty TimelineScrollButtonStyleProperty =
        DependencyProperty.Register(
                "TimelineScrollButtonStyle",
                typeof(Style),
                typeof(MultiTouchScrollViewer),
                new PropertyMetadata(default(Style)));

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      AttachPreviousButton();
      AttachNextButton();
      // Commands are bound after the buttons are looked up. A missing template part leaves its
      // field null, which also turns off the button enabling in OnScrollChanged.
      AttachCommands();
    }

    private void AttachCommands()
    {
      CommandBindings.Add(
              new System.Windows.Input.CommandBinding(
                      _previousCommand,
                      (_, _) =>
                      {
                        PreviousScroll();
                      }));

      CommandBindings.Add(
              new System.Windows.Input.CommandBinding(
                      _nextCommand,
                      (_, _) =>
                      {
                        NextScroll();
                      }));
    }

    private void AttachPreviousButton()
    {
      if (GetTemplateChild("PART_PreviousButton") is not Button button)
      {
        return;
      }

      _previousButton = button;
      // Not focusable, so clicking the button leaves keyboard focus where it was.
      _previousButton.Focusable = false;
      _previousButton.Command = _previousCommand;
      _previousButton.PreviewMouseRightButtonDown +=
          OnPreviewMouseRightPreviousButtonDown;
    }

    private void AttachNextButton()
    {
      if (GetTemplateChild("PART_NextButton") is not Button button)
      {
        return;
      }

      _nextButton = button;
      _nextButton.Focusable = false;
      _nextButton.Command = _nextCommand;
      _nextButton.PreviewMouseRightButtonDown +=
          OnPreviewMouseRightNextButtonDown;
    }

    private void PreviousScroll()
    {
      // Example: with an 800 pixel viewport, each click animates the offset 600 pixels back.
      AnimateHorizontalOffset(HorizontalOffset, ViewportWidth * -0.75);
    }

    private void NextScroll()
    {
      AnimateHorizontalOffset(HorizontalOffset, ViewportWidth * 0.75);
    }

    private void OnPreviewMouseRightPreviousButtonDown(
        object sender,
        System.Windows.Input.MouseButtonEventArgs mouseButtonEventArgs)
    {
      // Adding the negated offset makes the animation end at 0, the start of the content.
      AnimateHorizontalOffset(HorizontalOffset, -1 * HorizontalOffset);
    }

    private void OnPreviewMouseRightNextButtonDown(
        object sender,
        System.Windows.Input.MouseButtonEventArgs mouseButtonEventArgs)
    {
      // Ends at ScrollableWidth, the last scrollable position. For example, offset 300 with
      // ScrollableWidth 1000 animates by 700.
      AnimateHorizontalOffset(HorizontalOffset, ScrollableWidth - HorizontalOffset);
    }

    private void AnimateHorizontalOffset(double from, double toAdd)
    {
      var scrollAnim = new DoubleAnimation(
              from,
              from + toAdd,
              FromSeconds(.4));
      // A new animation on the property replaces one still running, and it starts from the current
      // HorizontalOffset, so rapid clicks continue from the present position.
      BeginAnimation(HorizontalOffsetMirrorProperty, scrollAnim);
    }

    protected override void OnScrollChanged(ScrollChangedEventArgs e)
    {
      base.OnScrollChanged(e);

      if (_previousButton == null || _nextButton == null)
      {
        return;
      }

      _previousButton.IsEnabled = true;
      _nextButton.IsEnabled = true;

      // When the content fits the viewport, both the offset and ScrollableWidth are 0, so both
      // buttons end up disabled.
      if (e.HorizontalOffset == 0)
      {
        _previousButton.IsEnabled = false;
      }

      if (e.HorizontalOffset == ScrollableWidth)
      {
        _nextButton.IsEnabled = false;
      }
    }
  }
}
