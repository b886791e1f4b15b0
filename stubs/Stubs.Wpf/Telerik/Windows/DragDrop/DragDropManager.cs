// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.DragDrop.DragDropManager.IsDragInProgress.
using System.Runtime.CompilerServices;
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// Tells whether a drag is over this program's windows. It follows the WPF drag-and-drop events
    /// every element receives: a drag is in progress from the moment it enters an element until it
    /// is dropped or leaves.
    /// </summary>
    public static class DragDropManager
    {
        private static bool _isDragInProgress;

        public static bool IsDragInProgress => _isDragInProgress;

        // Registered when this assembly loads, which is before any of its controls is shown, so the
        // first drag is seen too. Preview events tunnel from the window down, so the window sees a
        // drag enter before the element under the pointer does.
#pragma warning disable CA2255 // the point is to run at load, before any drag
        [ModuleInitializer]
        internal static void FollowDragEvents()
        {
            EventManager.RegisterClassHandler(typeof(UIElement), System.Windows.DragDrop.PreviewDragEnterEvent,
                new DragEventHandler((sender, e) => _isDragInProgress = true), true);
            EventManager.RegisterClassHandler(typeof(UIElement), System.Windows.DragDrop.PreviewDragOverEvent,
                new DragEventHandler((sender, e) => _isDragInProgress = true), true);
            EventManager.RegisterClassHandler(typeof(UIElement), System.Windows.DragDrop.PreviewDragLeaveEvent,
                new DragEventHandler((sender, e) => _isDragInProgress = false), true);
            EventManager.RegisterClassHandler(typeof(UIElement), System.Windows.DragDrop.PreviewDropEvent,
                new DragEventHandler((sender, e) => _isDragInProgress = false), true);
        }
#pragma warning restore CA2255
    }
}
