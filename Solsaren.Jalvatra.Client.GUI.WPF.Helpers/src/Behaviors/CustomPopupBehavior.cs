/*
 * Positions a Popup through its custom placement callback: the placement point is shifted by
 * offsets from an IPopupOffset DataContext and then multiplied by the popup's DPI scaling. The
 * view model is read on attach and again on each DataContext change, and the callback uses
 * whichever one was stored last. While the popup is open, each layout pass of its placement target
 * nudges PlacementRectangle so the popup works out its position again. When the popup opens, focus
 * is moved into its content.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Interfaces;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Behaviors;

public class CustomPopupBehavior : Behavior<FrameworkElement>
{
    private Popup _popup;
    private IPopupOffset viewmodel;

    protected override void OnAttached()
    {
        base.OnAttached();

        _popup = this.AssociatedObject as Popup;

        var vm = this.AssociatedObject.DataContext as IPopupOffset;
        SetViewModel(vm);

        // Only a placement target that is already set when the behavior attaches is watched; a
        // target assigned later does not trigger repositioning.
        if (_popup.PlacementTarget != null)
        {
            _popup.PlacementTarget.LayoutUpdated += OnPopupTargetLayoutUpdated;
        }

        _popup.CustomPopupPlacementCallback += popup_CustomPopupPlacementCallback;

        this.AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
        _popup.Opened += Opened;
    }

    private void OnPopupTargetLayoutUpdated(object sender, EventArgs e)
    {
        if (_popup.IsOpen)
        {
            ResetPopUp();
        }
    }

    private void ResetPopUp()
    {
        var random = new Random();
        // X is a random value below 0.001, so the new rectangle almost always differs from the
        // current one; a changed value is what makes the popup reposition, while assigning an
        // identical rectangle would change nothing.
        _popup.PlacementRectangle = new Rect(new Point(random.NextDouble() / 1000, 0), new Size(75, 25));
    }

    private void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var vm = this.AssociatedObject.DataContext as IPopupOffset;
        SetViewModel(vm);
    }

    private void SetViewModel(IPopupOffset vm)
    {
        // A DataContext that is not an IPopupOffset leaves the previous view model in place, so
        // its offsets keep applying.
        if (vm != null)
        {
            viewmodel = vm;
        }

    }

    private CustomPopupPlacement[] popup_CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point p)
    {
        if (viewmodel != null)
        {
            p.X += viewmodel.PopupHorizontalOffset;
            p.Y += viewmodel.PopupVerticalOffset;
        }

        var scaleX = 1.0;
        var scaleY = 1.0;

        var scaling = WindowsScalingHelper.GetDpiScaling(_popup);
        scaleX = scaling.ScaleX;
        scaleY = scaling.ScaleY;

        // Offsets are added before scaling, so they get scaled as well: p.X 0, offset 10 and
        // ScaleX 1.5 give X 15.
        p.X *= scaleX;
        p.Y *= scaleY;

        // Both entries use the same point and differ only in the axis along which WPF moves the
        // popup when the screen edge would hide it.
        return
            new[]
            {
                    new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal),
                    new CustomPopupPlacement(p, PopupPrimaryAxis.Vertical)
            };
    }

    private void Opened(object sender, EventArgs e)
    {
        // A Next traversal starting from the popup's child sends keyboard focus onward into the
        // popup content.
        _popup.Child.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
    }
}
