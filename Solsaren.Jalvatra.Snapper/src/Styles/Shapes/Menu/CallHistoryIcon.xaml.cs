using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu
{
    /// <summary>
    /// Menu icon for the call history: a clock; the menu items create it as their content.
    /// </summary>
    public partial class CallHistoryIcon : UserControl
    {
        public CallHistoryIcon()
        {
            InitializeComponent();
        }
    }
}
