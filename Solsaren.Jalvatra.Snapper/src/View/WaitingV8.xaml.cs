using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View;
/// <summary>
/// Interaction logic for WaitingV8.xaml
/// </summary>
public partial class WaitingV8 : UserControl
{
    public WaitingV8()
    {
        // Loads the XAML layout; named elements stay null until this runs.
        InitializeComponent();
    }
}
