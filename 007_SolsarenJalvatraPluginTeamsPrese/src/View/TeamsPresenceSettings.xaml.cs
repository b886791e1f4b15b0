using System.Windows.Controls;
using Solsaren.Jalvatra.Plugin.TeamsPresence.ViewModel;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence.View
{
    public partial class TeamsPresenceSettings : UserControl
    {
        /// <summary>
        /// The model is only stored, and DataContext is not set here, so the XAML bindings depend
        /// on a data context assigned elsewhere.
        /// </summary>
        public TeamsPresenceSettings(TeamsPresenceSettingsViewModel model)
        {
            InitializeComponent();
            Model = model;
        }

        public TeamsPresenceSettingsViewModel Model { get; }
    }
}
