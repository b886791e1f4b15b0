using System.Windows;
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// A list of options of which one is chosen, each shown as a radio button: a ListBox, so
    /// ItemsSource, DisplayMemberPath, SelectedItem and SelectedValue work as there.
    /// </summary>
    public class RadioButtonListV8 : ListBox
    {
        /// <summary>
        /// Makes the theme style keyed on this type supply the radio buttons.
        /// </summary>
        static RadioButtonListV8()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadioButtonListV8),
                new FrameworkPropertyMetadata(typeof(RadioButtonListV8)));
        }
    }
}
