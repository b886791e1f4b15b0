/*
 * Code-behind that forwards its Loaded and Unloaded events to the call history overview view model
 * held by the container's MainViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Snapper.ViewModel;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for CallHistoryOverview.xaml
/// </summary>
public partial class CallHistoryOverview : UserControl
{
    public CallHistoryOverview()
    {
        this.InitializeComponent();
        // Each Model access resolves the view model again, so both handlers bind to the instance
        // that is current at construction.
        this.Loaded += this.Model.OnCallHistoryOverViewLoaded;
        this.Unloaded += this.Model.OnCallHistoryOverViewUnloaded;
    }
    protected CallHistoryOverviewViewModel Model => Ioc.Default.GetRequiredService<MainViewModel>().CallHistoryOverviewViewModel;
}
