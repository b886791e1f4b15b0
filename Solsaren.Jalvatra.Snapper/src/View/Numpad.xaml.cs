/*
 * Code-behind for a WPF user control whose constructor only runs InitializeComponent, and which
 * declares no members of its own.
 */
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Snapper.ViewModel;
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for Numpad.xaml
    /// </summary>
    public partial class Numpad : UserControl
    {
        public Numpad()
        {
            InitializeComponent();
        }
    }
}
