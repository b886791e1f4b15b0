/*
 * Code-behind for a WPF user control whose constructor only builds its markup-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for AdvancedStatisticsFilterViewV8.xaml
    /// </summary>
    public partial class AdvancedStatisticsFilterViewV8 : UserControl
    {
        public AdvancedStatisticsFilterViewV8()
        {
            InitializeComponent();
        }
    }
}
