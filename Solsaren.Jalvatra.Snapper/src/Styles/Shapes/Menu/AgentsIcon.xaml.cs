using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu
{
    /// <summary>
    /// Menu icon for the agents: two people; the menu items create it as their content.
    /// </summary>
    public partial class AgentsIcon : UserControl
    {
        public AgentsIcon()
        {
            InitializeComponent();
        }
    }
}
