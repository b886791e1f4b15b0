/*
 * Code-behind that builds its XAML and then initializes the Wrapup view model exposed by the
 * dashboard view model. It resolves the wrap-up service and identity service from the container
 * and passes both in. Model is resolved again on every access, not cached.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows.Controls;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for WrapUp.xaml
    /// </summary>
    public partial class WrapUp : UserControl
    {
        public WrapUp()
        {
            this.InitializeComponent();
            WrapUpService WrapUpService = Ioc.Default.GetRequiredService<WrapUpService>();
            IIdentityService IdentityService = Ioc.Default.GetRequiredService<IIdentityService>();
            this.Model.Initialize(WrapUpService, IdentityService);
        }

        protected WrapupViewModel Model
        {
            get
            {
                return Ioc.Default.GetRequiredService<DashboardViewModel>().Wrapup;
            }
        }
    }
}
