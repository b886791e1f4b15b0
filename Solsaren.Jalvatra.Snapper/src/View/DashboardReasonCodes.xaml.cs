/*
 * Forwards combo box selection changes to the DashboardReasonCodeViewModel held in DataContext
 * while the control is loaded. On each load, it also asks that model for the active reason code.
 */
using System.Windows;
using System.Windows.Controls;

using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for DashboardReasonCodes.xaml
    /// </summary>
    public partial class DashboardReasonCodes : UserControl
    {
        public DashboardReasonCodes()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Attached on load and detached on unload, so the handler runs only while the control
            // is in the visual tree.
            ReasonCodeComboBox.SelectionChanged += ReasonCodeComboBox_SelectionChanged;
            await (DataContext as DashboardReasonCodeViewModel).GetActiveReasonCode();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ReasonCodeComboBox.SelectionChanged -= ReasonCodeComboBox_SelectionChanged;
        }

        private async void ReasonCodeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // DataContext must be a DashboardReasonCodeViewModel, otherwise the cast yields null
            // and this call throws.
            await (DataContext as DashboardReasonCodeViewModel).OnReasonCodeChangedCommand(e, ReasonCodeComboBox.IsDropDownOpen);
        }
    }
}
