using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View {
    /// <summary>
    /// Interaction logic for GeneralSettingsV8.xaml
    /// </summary>
    public partial class GeneralSettingsV8 : UserControl {

        public GeneralSettingsV8() {
            // Builds the named controls declared in the XAML.
            InitializeComponent();
        }        
    }
}
