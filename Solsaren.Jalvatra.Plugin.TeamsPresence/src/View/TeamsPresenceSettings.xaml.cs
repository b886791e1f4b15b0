using System.Windows.Controls;
using Solsaren.Jalvatra.Plugin.TeamsPresence.ViewModel;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence.View
{
    public partial class TeamsPresenceSettings : UserControl
    {
        /// <summary>
        /// The model is the data context the XAML bindings read.
        /// </summary>
        public TeamsPresenceSettings(TeamsPresenceSettingsViewModel model)
        {
            InitializeComponent();
            Model = model;
            DataContext = model;
        }

        public TeamsPresenceSettingsViewModel Model { get; }
    }
}
