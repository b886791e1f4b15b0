/*
 * Code-behind for a user control that hooks its Loaded and Unloaded events to handlers on the
 * UserInfo part of the main view model. The view model is resolved from the container on each
 * Model access.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows.Controls;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for UserInfo.xaml
    /// </summary>
    public partial class UserInfo : UserControl
    {
        public UserInfo()
        {
            this.InitializeComponent();
            this.Loaded += this.Model.UserInfo.OnLoaded!;
            this.Unloaded += this.Model.UserInfo.OnUnloaded!;
        }

        protected MainViewModelV8 Model
        {
            get
            {
                return Ioc.Default.GetRequiredService<MainViewModelV8>();
            }
        }
    }
}
