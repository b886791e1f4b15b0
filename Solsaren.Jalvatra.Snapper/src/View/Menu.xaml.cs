/*
 * Menu control code-behind that, when constructed, initializes the menu view model held by the
 * main view model with the general module from the configuration service.
 */
using DI = CommunityToolkit.Mvvm.DependencyInjection;

using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.ViewModel;


namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for Menu.xaml
    /// </summary>
    public partial class Menu : System.Windows.Controls.UserControl
    {
        protected MenuViewModel Model => DI.Ioc.Default.GetRequiredService<MainViewModel>().MainMenu;

        public Menu()
        {
            InitializeComponent();

            // Both this service and MainViewModel must be registered before the control is
            // created, or GetRequiredService throws.
            var service = DI.Ioc.Default.GetRequiredService<IConfigurationService>();

            Model.Initialize(service.GerneralModule);
        }
    }
}
