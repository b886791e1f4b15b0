using System.Windows;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers;

/// <summary>
/// Searches the visual tree below or above an element.
/// </summary>
public static class VisualChildHelper
{
    /// <summary>
    /// The first element of type T below the parent, depth first: a child's own descendants are
    /// searched before its next sibling. Null if there is none, e.g. before the template is
    /// applied; the parent itself is not a candidate.
    /// </summary>
    public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        if (parent == null)
        {
            return null;
        }

        var count = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found)
            {
                return found;
            }

            var descendant = FindVisualChild<T>(child);
            if (descendant != null)
            {
                return descendant;
            }
        }

        return null;
    }

    /// <summary>
    /// The nearest ancestor of type T; null if there is none. The search starts at the parent, so
    /// an element that is itself a T is never returned for itself.
    /// </summary>
    public static T FindParent<T>(DependencyObject child) where T : DependencyObject
    {
        var parent = child == null ? null : VisualTreeHelper.GetParent(child);
        while (parent != null)
        {
            if (parent is T found)
            {
                return found;
            }

            parent = VisualTreeHelper.GetParent(parent);
        }

        return null;
    }
}
