using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu
{
    /// <summary>
    /// Menu icon for the wrap-up: an hourglass; the menu items create it as their content.
    /// </summary>
    public partial class WrapUpIcon : UserControl
    {
        public WrapUpIcon()
        {
            InitializeComponent();
        }
    }
}
