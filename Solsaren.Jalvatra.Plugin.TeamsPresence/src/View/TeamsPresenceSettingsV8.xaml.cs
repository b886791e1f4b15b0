/*
 * Settings control whose constructor builds the XAML content and sets the given view model as both
 * Model and the binding data context.
 */
using System.Windows.Controls;
using Solsaren.Jalvatra.Plugin.TeamsPresence.ViewModel;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence.View
{
    public partial class TeamsPresenceSettingsV8 : UserControl
    {
        public TeamsPresenceSettingsV8(TeamsPresenceSettingsViewModel model)
        {
            InitializeComponent();
            Model = model;
            DataContext = model;
        }
        public TeamsPresenceSettingsViewModel Model { get; }
    }
}
