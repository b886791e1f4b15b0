// The WPF names the Teams presence plug-in is written against, so that its code compiles and runs here, where
// WPF does not: a UserControl that holds only its data context, and the InitializeComponent that the XAML of its two
// settings views would generate; no XAML is loaded here.
namespace System.Windows.Controls
{
    public class UserControl
    {
        public object DataContext { get; set; }
    }
}

namespace Solsaren.Jalvatra.Plugin.TeamsPresence.View
{
    public partial class TeamsPresenceSettings
    {
        private void InitializeComponent()
        {
        }
    }

    public partial class TeamsPresenceSettingsV8
    {
        private void InitializeComponent()
        {
        }
    }
}
