using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for HeaderNotificationsV8.xaml
/// </summary>
public partial class HeaderNotificationsV8 : UserControl
{
    public HeaderNotificationsV8()
    {
        // InitializeComponent loads the XAML markup; named elements stay null until it runs.
        InitializeComponent();
    }
}
