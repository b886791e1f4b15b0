using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu
{
    /// <summary>
    /// Menu icon for the settings: a gear; the menu items create it as their content.
    /// </summary>
    public partial class SettingsIcon : UserControl
    {
        public SettingsIcon()
        {
            InitializeComponent();
        }
    }
}
