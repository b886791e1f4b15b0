/*
 * Code-behind that hands its Loaded event to the agent overview view model, which it gets from the
 * shared MainViewModel in the default service container.
 */
using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Snapper.ViewModel;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for AgentOverview.xaml
/// </summary>
public partial class AgentOverview : UserControl
{
    public AgentOverview()
    {
        this.InitializeComponent();
        // Model is read once here, so the handler stays bound to the view model that was current
        // at construction.
        this.Loaded += this.Model.OnAgentOverviewLoaded;
    }

    protected AgentOverviewViewModel Model => Ioc.Default.GetRequiredService<MainViewModel>().AgentOverviewViewModel;
}
