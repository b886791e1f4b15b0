/*
 * Code-behind for a WPF user control, where the constructor just calls InitializeComponent to
 * build the markup-defined content.
 */
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for CallHistoryItemOptionMenu.xaml
    /// </summary>
    public partial class CallHistoryItemOptionMenu : UserControl
    {
        public CallHistoryItemOptionMenu()
        {
            InitializeComponent();
        }
    }
}
