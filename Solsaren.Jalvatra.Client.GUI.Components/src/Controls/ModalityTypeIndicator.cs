using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// Indicates a modality type.
    /// </summary>
    public class ModalityTypeIndicator : Control
    {
        /// <summary>
        /// Identifies the <see cref="Type"/>'s dependency property.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register(
                "Type", typeof(ExtendedModalityType), typeof(ModalityTypeIndicator),
                new PropertyMetadata(ExtendedModalityType.Unknown));

        /// <summary>
        /// Gets or sets the modality type.
        /// </summary>
        public ExtendedModalityType Type
        {
            // Defaults to Unknown until a type is assigned. Bindings set the value without going
            // through this setter.
            get { return (ExtendedModalityType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// Initializes the <see cref="ModalityTypeIndicator"/> class.
        /// </summary>
        static ModalityTypeIndicator()
        {
            // This makes WPF look up a style keyed on this exact type. Without it the plain
            // Control style applies and the indicator has no template of its own.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModalityTypeIndicator),
                new FrameworkPropertyMetadata(typeof(ModalityTypeIndicator)));
        }
    }
}
