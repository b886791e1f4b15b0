using System.Windows;
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// The dial pad of the V8 layout.
    /// </summary>
    public class NumpadV8 : Control
    {
        /// <summary>
        /// Whether the pad's sub-items are shown. False by default; the numpad view sets it back to
        /// false when the numpad is closed.
        /// </summary>
        public static readonly DependencyProperty IsSubItemsShowingProperty =
            DependencyProperty.Register("IsSubItemsShowing", typeof(bool), typeof(NumpadV8),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsSubItemsShowing
        {
            get { return (bool)GetValue(IsSubItemsShowingProperty); }
            set { SetValue(IsSubItemsShowingProperty, value); }
        }
    }
}
