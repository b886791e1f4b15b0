using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Solsaren.Jalvatra.Client.GUI.Components.Interfaces;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// A ScrollViewer that tells the items of the list it scrolls whether they are on screen:
    /// after every scroll, resize or change of the list's size, each IScrollViewItem gets IsInView
    /// true while its container overlaps the viewer, and false once it no longer does.
    /// </summary>
    public class ExtendedScrollViewer : ScrollViewer
    {
        private HashSet<IScrollViewItem> _itemsInView = new HashSet<IScrollViewItem>();

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);
            UpdateItemsInView();
        }

        /// <summary>
        /// The list is the ItemsControl whose template holds this viewer (as a ListView's does), or
        /// one placed in it as its content. Only generated containers are looked at, so an item
        /// virtualized away counts as out of view.
        /// </summary>
        private void UpdateItemsInView()
        {
            var itemsControl = TemplatedParent as ItemsControl ?? Content as ItemsControl;
            var itemsPresenter = VisualChildHelper.FindVisualChild<ItemsPresenter>(this);
            if (itemsControl == null || itemsPresenter == null || VisualTreeHelper.GetChildrenCount(itemsPresenter) == 0)
            {
                return;
            }

            if (VisualTreeHelper.GetChild(itemsPresenter, 0) is not Panel itemsHost)
            {
                return;
            }

            var visibleArea = new Rect(RenderSize);
            var itemsInView = new HashSet<IScrollViewItem>();
            foreach (UIElement container in itemsHost.Children)
            {
                if (itemsControl.ItemContainerGenerator.ItemFromContainer(container) is IScrollViewItem item
                    && IsShown(container, visibleArea))
                {
                    itemsInView.Add(item);
                }
            }

            // Items that left the view, were virtualized away or removed from the list.
            foreach (var item in _itemsInView)
            {
                if (!itemsInView.Contains(item))
                {
                    item.IsInView = false;
                }
            }

            foreach (var item in itemsInView)
            {
                if (!item.IsInView)
                {
                    item.IsInView = true;
                }
            }

            _itemsInView = itemsInView;
        }

        /// <summary>
        /// True when a visible container and the viewer share an area; touching edges do not count.
        /// </summary>
        private bool IsShown(UIElement container, Rect visibleArea)
        {
            if (!container.IsVisible)
            {
                return false;
            }

            var bounds = container.TransformToAncestor(this).TransformBounds(new Rect(container.RenderSize));
            bounds.Intersect(visibleArea);
            return !bounds.IsEmpty && bounds.Width > 0 && bounds.Height > 0;
        }
    }
}
