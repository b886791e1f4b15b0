/*
 * Stops the attached element from reacting to the mouse wheel and sends the wheel movement to the
 * nearest ScrollViewer above it instead. Both the preview and the bubbling wheel events are marked
 * handled, and a new MouseWheel event with the same device, timestamp and Delta is raised on the
 * ScrollViewer found by VisualChildHelper.FindParent. The outer view then scrolls as if the wheel
 * had been used over it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Behaviors;

public class IgnoreMouseWheelBehavior : Behavior<UIElement>
{
    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.MouseWheel += OnMouseWheel;
        AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.MouseWheel -= OnMouseWheel;
        AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;

        base.OnDetaching();
    }

    private void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = true;

        // The search starts at the element and goes up, so the target is an ancestor ScrollViewer,
        // not one inside the element.
        var scrollViewerUncle = VisualChildHelper.FindParent<ScrollViewer>(this.AssociatedObject);

        // A new args object is built because the original has already been marked handled; it is
        // raised as the bubbling MouseWheel event with the element as Source.
        MouseWheelEventArgs eventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = UIElement.MouseWheelEvent,
            Source = sender
        };

        scrollViewerUncle.RaiseEvent(eventArgs);
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = true;

        // Same redirection as the bubbling handler, so the wheel movement is sent on even when the
        // element's own handling happens in the preview phase.
        var scrollViewerUncle = VisualChildHelper.FindParent<ScrollViewer>(this.AssociatedObject);

        MouseWheelEventArgs eventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = UIElement.MouseWheelEvent,
            Source = sender
        };

        scrollViewerUncle.RaiseEvent(eventArgs);
    }
}
