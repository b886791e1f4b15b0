using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View;
/// <summary>
/// Interaction logic for ConnectedV8.xaml
/// </summary>
public partial class ConnectedV8 : UserControl
{
    public ConnectedV8()
    {
        // Loads the XAML layout; named elements stay null until this runs.
        InitializeComponent();
    }
}
