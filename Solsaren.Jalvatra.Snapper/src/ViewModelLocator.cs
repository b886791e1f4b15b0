/*
 * Connects the application's services to its view models at start-up and exposes view models for
 * binding, resolving everything from the CommunityToolkit Ioc.Default container. The constructor
 * first initializes the two settings overview view models. It then resolves the services and
 * passes each one callbacks taken from the main, dashboard and V8 main view models, so that
 * service events reach the view models. The view model properties resolve on every read, so the
 * constructor's own uses of MainViewModel, DashboardViewModel and MainViewModelV8 also go through
 * the container.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Interface.Service;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Service.ClientIntegration;
using Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;
using Solsaren.Jalvatra.Snapper.Service.SupervisorService;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Service and viewmodels depended on this initialization
            var settingsOverviewViewModel = Ioc.Default.GetRequiredService<SettingsOverviewViewModel>();
            // Initialize runs on the instance resolved here. The properties below resolve the same
            // type again, so they see this initialized object only if the container hands out one
            // shared instance.
            settingsOverviewViewModel.Initialize();
            var settingsOverviewViewModelV8 = Ioc.Default.GetRequiredService<SettingsOverviewViewModelV8>();
            settingsOverviewViewModelV8.Initialize();

            
            // GetRequiredService throws when a type is not registered, so a missing registration
            // stops construction here, before any callback is registered.
            var coreService = Ioc.Default.GetRequiredService<CoreService>();
            var clientService = Ioc.Default.GetRequiredService<ClientService>();
            var agentStateService = Ioc.Default.GetRequiredService<AgentStateService>();
            var wrapupService = Ioc.Default.GetRequiredService<WrapUpService>();
            var uccService = Ioc.Default.GetRequiredService<UccService>();
            var agentService = Ioc.Default.GetRequiredService<AgentService>();
            var configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();
            var supervisorService = Ioc.Default.GetRequiredService<SupervisorService>();
            var recordingService = Ioc.Default.GetRequiredService<ScreenRecordingService>();
            var conversationService = Ioc.Default.GetRequiredService<ConversationService>();
            var trayIconService = Ioc.Default.GetRequiredService<TrayIconService>();
            var actionCenterService = Ioc.Default.GetRequiredService<ActionCenterService>();
            var securityService = Ioc.Default.GetRequiredService<ISecurityService>();

            // Each callback is a method group bound to the view model instance that the property
            // returns at this moment.
            coreService.RegisterUccManagerAdd(MainViewModel.UccSelection.OnUccManagerAdded);
            coreService.RegisterUccManagerRemoved(MainViewModel.UccSelection.OnUccManagerRemoved);
            
            // The same agent state event gets four subscribers, spread over the main and dashboard
            // view models.
            agentStateService.RegisterOnAgentStateChanged(MainViewModel.UccSelection.OnAgentStateChanged);
            agentStateService.RegisterOnAgentStateChanged(DashboardViewModel.CallOnBehalf.OnAgentStateChanged);
            agentStateService.RegisterOnAgentStateChanged(MainViewModel.AgentOverviewViewModel.OnAgentStateChanged);
            agentStateService.RegisterOnAgentStateChanged(MainViewModel.CallStatisticsViewModel.OnAgentStateChanged);
            
            wrapupService.RegisterOnDialogueConnected(DashboardViewModel.Wrapup.OnDialogueConnected);
            // Hunt and outbound wrap-ups both go to the same OnDialogueNotified handler, so that
            // handler cannot tell them apart by which registration called it.
            wrapupService.RegisterOnWrapUpHunt(DashboardViewModel.Wrapup.OnDialogueNotified);
            wrapupService.RegisterOnWrapUpOutbound(DashboardViewModel.Wrapup.OnDialogueNotified);
            wrapupService.RegisterOnAgentDischarge(DashboardViewModel.Wrapup.OnAgentDischarge);
            wrapupService.RegisterOnAgentDischargeEnded(DashboardViewModel.Wrapup.OnAgentDischargeEnded);
            wrapupService.RegisterOnWrapUpReceived(DashboardViewModel.Wrapup.OnWrapUpReceived);

            // Fifteen consumers subscribe to UCC changes here. They are a mix of view models and
            // the supervisor, agent, recording and tray icon services. Handlers whose names end in
            // Async are registered the same way as the others.
            uccService.RegisterOnUccChanged(MainViewModel.AgentOverviewViewModel.ConfigureUccAsync);
            uccService.RegisterOnUccChanged(MainViewModel.CallHistoryOverviewViewModel.ConfigureUccAsync);
            uccService.RegisterOnUccChanged(DashboardViewModel.CallStatistics.ConfigureUccAsync);
            uccService.RegisterOnUccChanged(DashboardViewModel.AgentStatistics.ConfigureUcc);
            uccService.RegisterOnUccChanged(supervisorService.ConfigureUcc);
            uccService.RegisterOnUccChanged(DashboardViewModel.ReasonCodes.ConfigureUccAsync);
            uccService.RegisterOnUccChanged(agentService.ConfigureUcc);
            uccService.RegisterOnUccChanged(recordingService.ConfigureUcc);
            uccService.RegisterOnUccChanged(DashboardViewModel.Wrapup.ConfigureUccAsync);
            uccService.RegisterOnUccChanged(DashboardViewModel.PersonalStatistics.ConfigureUcc);
            uccService.RegisterOnUccChanged(MainViewModel.AdvancedStatisticsOverviewViewModel.ConfigureUccAsync);
            uccService.RegisterOnUccChanged(trayIconService.ConfigureUcc);
            uccService.RegisterOnUccChanged(MainViewModelV8.MePerson.MePersonPresence.ConfigureUcc);
            uccService.RegisterOnUccChanged(MainViewModelV8.UserInfo.ConfigureUcc);
            uccService.RegisterOnUccChanged(MainViewModel.Numpad.ConfigureUcc);
            
            // Only the call-on-behalf, agent statistics and numpad view models also react to a UCC
            // being removed.
            uccService.RegisterOnUccRemoved(DashboardViewModel.CallOnBehalf.RemoveUcc);
            uccService.RegisterOnUccRemoved(DashboardViewModel.AgentStatistics.RemoveUcc);
            uccService.RegisterOnUccRemoved(MainViewModel.Numpad.RemoveUcc);

            // Hub connection time-outs reach the call-on-behalf, wrap-up and numpad view models.
            // The numpad is also the only subscriber to UCC manager state changes.
            uccService.RegisterHubConnectionTimedOut(DashboardViewModel.CallOnBehalf.OnHubConnectionTimedOut);
            uccService.RegisterHubConnectionTimedOut(DashboardViewModel.Wrapup.OnHubConnectionTimedOut);
            uccService.RegisterHubConnectionTimedOut(MainViewModel.Numpad.OnHubConnectionTimedOut);

            uccService.RegisterUccManagerStateChanged(MainViewModel.Numpad.OnUccManagerStateChanged);
            
            // Agent additions and removals are sent both to the agent overview and to the V8 user
            // info.
            agentService.RegisterAgentAdded(MainViewModel.AgentOverviewViewModel.OnAgentAdded);
            agentService.RegisterAgentRemoved(MainViewModel.AgentOverviewViewModel.OnAgentRemoved);
            
            agentService.RegisterAgentAdded(MainViewModelV8.UserInfo.OnAgentAdded);
            agentService.RegisterAgentRemoved(MainViewModelV8.UserInfo.OnAgentRemoved);

        }

        /// <summary>
        /// Each read resolves from the container, so a XAML binding gets whatever instance the
        /// registered lifetime produces.
        /// </summary>
        public MainViewModel MainViewModel => Ioc.Default.GetRequiredService<MainViewModel>();
        public DashboardViewModel DashboardViewModel => Ioc.Default.GetRequiredService<DashboardViewModel>();
        public SettingsOverviewViewModel SettingsOverviewViewModel => Ioc.Default.GetRequiredService<SettingsOverviewViewModel>();
        public CallStatisticsViewModel CallStatisticsViewModel => Ioc.Default.GetRequiredService<CallStatisticsViewModel>();
        public CallHistoryOverviewViewModel CallHistoryViewModel => Ioc.Default.GetRequiredService<CallHistoryOverviewViewModel>();
        public WrapupViewModel WrapupViewModel => Ioc.Default.GetRequiredService<WrapupViewModel>();
        public AdvancedStatisticsOverviewViewModel AdvancedStatisticsViewModel => Ioc.Default.GetRequiredService<AdvancedStatisticsOverviewViewModel>();
        public MainViewModelV8 MainViewModelV8 => Ioc.Default.GetRequiredService<MainViewModelV8>();
        public SettingsOverviewViewModelV8 SettingsOverviewViewModelV8 => Ioc.Default.GetRequiredService<SettingsOverviewViewModelV8>();


        public static void Cleanup()
        {
        }
    }
}
