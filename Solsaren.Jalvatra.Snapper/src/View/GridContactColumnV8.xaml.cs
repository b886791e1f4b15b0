using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View;
/// <summary>
/// Interaction logic for GridContactColumnV8.xaml
/// </summary>
public partial class GridContactColumnV8 : UserControl
{
    public GridContactColumnV8()
    {
        // Loads the XAML layout; named elements stay null until this runs.
        InitializeComponent();
    }
}
