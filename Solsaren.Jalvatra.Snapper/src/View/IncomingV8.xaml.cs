using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View;
/// <summary>
/// Interaction logic for IncomingV8.xaml
/// </summary>
public partial class IncomingV8 : UserControl
{
    public IncomingV8()
    {
        // Loads the XAML layout; named elements stay null until this runs.
        InitializeComponent();
    }
}
