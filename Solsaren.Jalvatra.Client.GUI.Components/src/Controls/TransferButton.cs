using System.Windows;
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// A button for transfer controls.
    /// </summary>
    public class TransferButton : Button
    {
        /// <summary>
        /// Identifies the <see cref="IsSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(TransferButton), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsTransferring"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTransferringProperty =
            DependencyProperty.Register("IsTransferring", typeof(bool), typeof(TransferButton), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            // Defaults to false. This is independent of the IsSelected properties on other WPF
            // controls and is not set when the button is clicked.
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is transferring.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is transferring; otherwise, <c>false</c>.
        /// </value>
        public bool IsTransferring
        {
            // Defaults to false. Both flags can be true at the same time, and nothing here keeps
            // them consistent with each other.
            get { return (bool)GetValue(IsTransferringProperty); }
            set { SetValue(IsTransferringProperty, value); }
        }

        /// <summary>
        /// Initializes the <see cref="TransferButton"/> class.
        /// </summary>
        static TransferButton()
        {
            // This keys the default style to TransferButton, so a style targeting this type can
            // react to IsSelected and IsTransferring. Without it the standard Button look is used.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransferButton), new FrameworkPropertyMetadata(typeof(TransferButton)));
        }
    }
}
