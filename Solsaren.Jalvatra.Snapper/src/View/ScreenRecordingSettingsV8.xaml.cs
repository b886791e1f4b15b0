/*
 * Screen recording settings view whose code-behind just builds its XAML-defined content in the
 * constructor.
 */
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View {

    /// <summary>
    /// Interaction logic for ScreenRecordingSettingsV8.xaml
    /// </summary>
    public partial class ScreenRecordingSettingsV8 : UserControl {
        public ScreenRecordingSettingsV8() {
            InitializeComponent();
        }
    }
}
