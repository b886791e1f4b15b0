/*
 * Scrolls a ListView so that a newly selected item is shown, and scrolls it back to the top when
 * the selection becomes empty. The inner ScrollViewer is looked up on attach and, if it is not
 * found yet, again on demand, then cached.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Behaviors;

public class ListViewScrollIntoViewBehavior : Behavior<FrameworkElement>
{
    private ListView _listView;
    private ScrollViewer _scrollviewer;
    private object _lastItem;

    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject is not ListView listView)
        {
            return;
        }

        _listView = listView;
        // The template may not be applied yet on attach, so a failed lookup here is retried the
        // next time the selection is cleared.
        GetScrollviewer();
        _listView.SelectionChanged += ListViewOnSelectionChanged;
    }

    private void ListViewOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedItem = (sender as ListView)?.SelectedItem;
        if (selectedItem == null)
        {
            _lastItem = null;
            if (GetScrollviewer())
            {
                _scrollviewer.ScrollToTop();
            }
        }
        else
        {
            // The last item is remembered so that selection events which leave the same item
            // selected cause no scrolling; for example, selecting A and then raising another
            // change with A still selected does nothing.
            if (object.Equals(_lastItem, selectedItem))
            {
                return;
            }

            _lastItem = selectedItem;
            _listView.ScrollIntoView(selectedItem);
        }
    }

    /// <summary>
    /// Returns whether a ScrollViewer is available; once one is found it is kept and never searched
    /// for again.
    /// </summary>
    private bool GetScrollviewer()
    {
        if (_scrollviewer != null)
        {
            return true;
        }

        _scrollviewer = VisualChildHelper.FindVisualChild<ScrollViewer>(_listView);
        return _scrollviewer != null;
    }
}
