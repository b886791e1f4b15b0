/*
 * Code-behind for the numpad control: it hides the numpad's sub-items when the main view model
 * raises its close event, and forwards scroll changes to the numpad view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View {
    /// <summary>
    /// Interaction logic for NumpadV8.xaml
    /// </summary>
    public partial class NumpadV8 : UserControl
    {
        protected MainViewModelV8 MainViewModelV8 => Ioc.Default.GetRequiredService<MainViewModelV8>();

        public NumpadV8()
        {
            this.InitializeComponent();
            MainViewModelV8.NumpadCloseCommand += OnNumpadCloseCommand; 
        }

        private void OnNumpadCloseCommand(object sender, System.EventArgs args)
        {
            NumpadControl.IsSubItemsShowing = false;
        }

        private async void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The view model's handler is awaited, so any exception it throws comes back through
            // this async void handler.
            await this.MainViewModelV8.MainViewModel.Numpad.OnScrollChanged(sender, e);
        }
    }
}
