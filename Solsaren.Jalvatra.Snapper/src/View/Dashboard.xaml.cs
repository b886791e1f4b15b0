/*
 * Builds the dashboard by resolving services from Ioc.Default and passing them to the
 * DashboardViewModel sub-models for call-on-behalf, agent statistics, call statistics and reason
 * codes. The constructor wires these up. OnApplyTemplate then initializes the model itself, and
 * Loaded notifies the client integration service.
 */
using CommunityToolkit.Mvvm.DependencyInjection;

using System;
using System.Windows;
using System.Windows.Controls;

using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Snapper.Resources;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Service.ClientIntegration;
using Solsaren.Jalvatra.Snapper.Service.SupervisorService;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : UserControl
    {
        /// <summary>
        /// Resolved from the container on every access rather than stored in a field.
        /// </summary>
        protected DashboardViewModel Model => Ioc.Default.GetRequiredService<DashboardViewModel>();

        public Dashboard()
        {
            InitializeComponent();

            var callOnBehalfManager = Ioc.Default.GetRequiredService<ICallOnBehalfManager>();
            var identityService = Ioc.Default.GetRequiredService<IIdentityService>();
            var agentService = Ioc.Default.GetRequiredService<AgentService>();

            // Stays null unless the user is a logged-on agent, or if resolving it throws; in that
            // case CallStatistics receives null.
            IContactManager contactManager = null;
            try
            {
                if (identityService != null
                    && identityService.IsLoggedOn
                    && identityService.ClientType == Snapper.FrameworkShared.Configuration.Enum.ClientType.Agent)
                {
                    contactManager = Ioc.Default.GetRequiredService<IContactManager>();
                    // The returned task is not awaited, so construction continues while the
                    // contact manager initializes.
                    contactManager.InitializeAsync();
                }
            }
            catch
            {

            }

            SupervisorService supervisorService = Ioc.Default.GetRequiredService<SupervisorService>();
            Model.CallOnBehalf.Initialize(callOnBehalfManager, identityService);
            Model.AgentStatistics.Initialize(agentService);

            Model.CallStatistics.Initialize(contactManager, supervisorService);
            // Invoke returns as soon as InitializeAsync hands back its task, without waiting for
            // that task to finish.
            Application.Current.Dispatcher.Invoke(() => Model.ReasonCodes.InitializeAsync(identityService));

            this.Loaded += OnLoaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Runs after the constructor has already initialized the sub-models.
            Model.Initialize();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Ioc.Default.GetRequiredService<ClientIntegrationService>().CheckWasOpenedDashboard();
        }
    }
}
