/*
 * Keeps the RadGridView passed to its Loaded handler so the mouse-down handler can later clear
 * that grid's selection.
 */
using Telerik.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace Solsaren.Jalvatra.Snapper.View {
    /// <summary>
    /// User control for the plugin settings.
    /// </summary>
    public partial class PluginSettingsV8 : UserControl {
        private RadGridView _radGridView;

        public PluginSettingsV8() {
            InitializeComponent();
        }

        private void OnPluginsGridViewLoaded(object sender, RoutedEventArgs e) {
            _radGridView = (RadGridView) sender;
        }

        /// <summary>
        /// Relies on the Loaded handler having run first, because until then the field is null.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e) {
            _radGridView.SelectedItem = null;
        }
    }
}
