/*
 * A WPF control that carries one bindable brush, Shadow, which defaults to transparent so an unset
 * shadow paints nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    public class AttendantIcon : Control
    {
        ///<summary>Sets the brush used to paint the shadow of the shape.</summary>
        [Bindable(true), Category("Appearance")]
        public Brush Shadow
        {
            get { return (Brush)GetValue(ShadowProperty); }
            set { SetValue(ShadowProperty, value); }
        }
        /// <summary>
        /// The wrapper property above reads and writes this registered value, so styles, bindings
        /// and code all share it.
        /// </summary>
        public static readonly DependencyProperty ShadowProperty = DependencyProperty.Register(
            nameof(Shadow), typeof(Brush), typeof(AttendantIcon), new PropertyMetadata(Brushes.Transparent));
    }
}
