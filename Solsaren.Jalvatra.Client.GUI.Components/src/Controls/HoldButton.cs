using System.Windows;
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// A simple button with a IsOnhold state.
    /// </summary>
    public class HoldButton : Button
    {
        /// <summary>
        /// Identifies the <see cref="IsOnhold"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsOnholdProperty =
            DependencyProperty.Register("IsOnhold", typeof(bool), typeof(HoldButton), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether this button is onhold.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this button is onhold; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnhold
        {
            // Defaults to false. It is a plain state flag for styling and does not change how
            // Click or Command behave.
            get { return (bool)GetValue(IsOnholdProperty); }
            set { SetValue(IsOnholdProperty, value); }
        }

        /// <summary>
        /// Initializes the <see cref="HoldButton"/> class.
        /// </summary>
        static HoldButton()
        {
            // Without this override the button takes the standard Button style, and triggers on
            // IsOnhold in the HoldButton style would never apply.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HoldButton), new FrameworkPropertyMetadata(typeof(HoldButton)));
        }
    }
}
