using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu
{
    /// <summary>
    /// Menu icon for the advanced statistics: bars; the menu items create it as their content.
    /// </summary>
    public partial class AdvStatisticsIcon : UserControl
    {
        public AdvStatisticsIcon()
        {
            InitializeComponent();
        }
    }
}
