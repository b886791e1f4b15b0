/*
 * Extends a scroll viewer for touch input and drag-and-drop. Touch manipulation reaches the base
 * scrolling only for non-inertial gestures with two or more touches. While a Telerik drag is in
 * progress, entering or moving within 100 pixels of the top or bottom edge starts a 10 ms timer.
 * Its ticks scroll vertically with growing speed, and the timer stops once the control is unloaded
 * or the pointer leaves its bounds.
 */
using System.Linq;
using System.Windows.Input;
using Solsaren.Jalvatra.Client.GUI.Components.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Telerik.Components.Controls
{
  public class MultiTouchScrollViewer : ExtendedScrollViewer
  {
    /// <summary>
    /// Timer interval in milliseconds and also the time factor in each step. One tick moves the
    /// offset by velocity × 10 pixels and adds 0.0005 × 10 = 0.005 to the velocity.
    /// </summary>
    private static readonly double s_dragInterval = 10.0;

    private static readonly double s_dragAcceleration = 0.0005;

    /// <summary>
    /// From the initial 0.05, the velocity reaches 2.0 after 390 ticks, about 3.9 seconds. From
    /// then on each tick scrolls 20 pixels.
    /// </summary>
    private static readonly double s_dragMaxVelocity = 2.0;

    private static readonly double s_dragInitialVelocity = 0.05;

    private static double s_dragMargin = 100.0;

    private System.Windows.Threading.DispatcherTimer _dragScrollTimer;

    private double _dragVelocity;

    private enum DragDirection
    {
        Down,

        Up
    }

    protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
    {
      var isInertialManipulation = e.IsInertial;
      // Single-finger and inertial deltas are left to other handlers. Handled is cleared either
      // way so the event keeps routing.
      var twoOrMoreTouches = TouchesOver.Count() >= 2;

      if (!isInertialManipulation && twoOrMoreTouches)
      {
        base.OnManipulationDelta(e);
      }

      e.Handled = false;
    }

    // disable ScrollViewer OnPreviewTouchDown handler
    protected override void OnPreviewTouchDown(TouchEventArgs e)
    {
    }

    public bool IsDragInProgress =>
        global::Telerik.Windows.DragDrop.DragDropManager.IsDragInProgress;

    /// <summary>
    /// Starts the auto-scroll timer when the pointer enters or moves inside an edge band; later
    /// movement is followed by the timer ticks.
    /// </summary>
    protected override void OnPreviewDragEnter(System.Windows.DragEventArgs args)
    {
      base.OnPreviewDragEnter(args);
      TryStartDragScroll();
    }

    protected override void OnPreviewDragOver(System.Windows.DragEventArgs args)
    {
      base.OnPreviewDragOver(args);
      TryStartDragScroll();
    }

    private void TryStartDragScroll()
    {
      if (!IsDragInProgress)
      {
        return;
      }

      var yPos = Mouse.GetPosition(this).Y;

      // When the control is shorter than 200 pixels the two edge bands overlap, and every position
      // counts as inside one.
      if (yPos >= s_dragMargin && yPos <= RenderSize.Height - s_dragMargin)
      {
        return;
      }

      // A running timer is reused, so repeated DragOver events neither restart it nor reset its
      // velocity.
      if (_dragScrollTimer != null)
      {
        return;
      }

      _dragVelocity = s_dragInitialVelocity;

      _dragScrollTimer = new System.Windows.Threading.DispatcherTimer();
      _dragScrollTimer.Tick += TickDragScroll;
      _dragScrollTimer.Interval = new System.TimeSpan(0, 0, 0, 0, (int)s_dragInterval);
      _dragScrollTimer.Start();
    }

    private void TickDragScroll(object sender, System.EventArgs e)
    {
      var haltDragScrollTimer = true;

      if (IsLoaded)
      {
        var mouseBoundingBox = new System.Windows.Rect(RenderSize);

        var mousePosition =
          MouseUtilities.GetMousePosition(this);
        if (mouseBoundingBox.Contains(mousePosition))
        {
          // The top band is checked first, so in an overlap of the two bands the view scrolls up.
          if (mousePosition.Y < s_dragMargin)
          {
            DragScroll(DragDirection.Up);
          }
          else if (mousePosition.Y > RenderSize.Height - s_dragMargin)
          {
            DragScroll(DragDirection.Down);
          }
          else
          {
            // In the middle band the velocity is reset but the timer keeps running, so returning
            // to an edge starts slowly again.
            _dragVelocity = s_dragInitialVelocity;
          }

          haltDragScrollTimer = false;
        }
      }

      if (haltDragScrollTimer)
      {
        CancelDrag();
      }
    }

    private void CancelDrag()
    {
      if (_dragScrollTimer == null)
      {
        return;
      }

      _dragScrollTimer.Tick -= TickDragScroll;
      _dragScrollTimer.Stop();
      _dragScrollTimer = null;
    }

    private void DragScroll(DragDirection direction)
    {
      var isScrollUp = (direction == DragDirection.Up);

      // Example: at velocity 0.05, one upward step moves the offset back by 0.5 pixels. The result
      // is never below 0.
      var newVerticalOffset = System.Math.Max(0,
              VerticalOffset +
              (isScrollUp
                ? -(_dragVelocity * s_dragInterval)
                : (_dragVelocity * s_dragInterval)));

      ScrollToVerticalOffset(newVerticalOffset);

      _dragVelocity = System.Math.Min(
              s_dragMaxVelocity,
              _dragVelocity + s_dragAcceleration * s_dragInterval);
    }
  }
}
