/*
 * Marks RequestBringIntoView handled at the attached ScrollViewer, so the request stops bubbling
 * there and no ancestor receives it. If the element is not a ScrollViewer, nothing is attached.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Behaviors;

public class ScrollViewerIgnoreRequestBringIntoViewBehavior : Behavior<FrameworkElement>
{
    private ScrollViewer _scrollViewer;

    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject is not ScrollViewer viewer)
        {
            return;
        }

        _scrollViewer = viewer;
        _scrollViewer.RequestBringIntoView += OnRequestBringIntoView;
    }

    private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
        e.Handled = true;
    }
}
