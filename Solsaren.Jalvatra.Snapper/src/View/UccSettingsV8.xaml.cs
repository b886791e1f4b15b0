using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for UccSettingsV8.xaml: the contact-centre settings tab.
    /// </summary>
    public partial class UccSettingsV8 : UserControl
    {
        public UccSettingsV8()
        {
            // InitializeComponent loads the XAML markup; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
