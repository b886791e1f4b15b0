using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu
{
    /// <summary>
    /// Menu icon for the dashboard: four tiles; the menu items create it as their content.
    /// </summary>
    public partial class DashboardIcon : UserControl
    {
        public DashboardIcon()
        {
            InitializeComponent();
        }
    }
}
