using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu
{
    /// <summary>
    /// Menu icon for the calls: a handset; the menu items create it as their content.
    /// </summary>
    public partial class CallsIcon : UserControl
    {
        public CallsIcon()
        {
            InitializeComponent();
        }
    }
}
