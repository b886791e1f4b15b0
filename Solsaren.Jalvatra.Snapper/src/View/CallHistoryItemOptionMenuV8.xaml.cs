/*
 * Code-behind for a WPF user control that does nothing beyond building its markup-defined content
 * in the constructor.
 */
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for CallHistoryItemOptionMenuV8.xaml
    /// </summary>
    public partial class CallHistoryItemOptionMenuV8 : UserControl
    {
        public CallHistoryItemOptionMenuV8()
        {
            InitializeComponent();
        }
    }
}
