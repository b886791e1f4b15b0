
namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for DashboardV8.xaml
/// </summary>
public partial class DashboardV8
{
    public DashboardV8()
    {
        // InitializeComponent loads the XAML markup; named elements stay null until it runs.
        InitializeComponent();
    }
}
