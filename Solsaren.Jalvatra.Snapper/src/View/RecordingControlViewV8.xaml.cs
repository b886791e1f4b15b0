using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for RecordingControlViewV8.xaml
/// </summary>
public partial class RecordingControlViewV8 : UserControl
{
    public RecordingControlViewV8()
    {
        // InitializeComponent loads the XAML markup; named elements stay null until it runs.
        InitializeComponent();
    }
}
