using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for AdvancedStatisticsSortViewV8.xaml
/// </summary>
public partial class AdvancedStatisticsSortViewV8 : UserControl
{
    public AdvancedStatisticsSortViewV8()
    {
        // Builds the controls declared in the markup; named elements are null until this runs.
        InitializeComponent();
    }
}
