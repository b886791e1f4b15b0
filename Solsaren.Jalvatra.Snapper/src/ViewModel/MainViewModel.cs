/*
 * Builds the main window's view model: it creates or resolves the child view models, assembles the
 * side menu from configuration, and turns collapse and close requests into window state changes or
 * an orderly shutdown. Almost all of its coordination goes through WeakReferenceMessenger. The
 * collapse button sends a CollapsedMessage that this class also receives. The close button only
 * posts a confirmation notification, and the shutdown runs when feedback for that notification
 * comes back or when the tray icon sends "close". Initialize must be called after construction so
 * the menu, UCC selection and numpad get their services.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.SDK;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Interface.Service;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Service.ClientIntegration;
using Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;
using Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu;
using Resourses = Solsaren.Jalvatra.Snapper.Resources.Properties.Resources;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class MainViewModel : ObservableRecipient
    {
        /// <summary>
        /// Configuration keys read with GetBool in GetMenuItems to decide whether the wrap-up and
        /// advanced-statistics entries are added to the menu.
        /// </summary>
        private const string _SHOW_WRAP_UP_MENU_BUTTON = "ShowWrapupMenuButton";
        private const string _ENABLE_ADVANCED_STATISTICS = "EnableAdvancedStatistics";

        private static readonly Logger _log = new Logger("MainViewModel");

        private bool _isCollapsed;
        private double _width;
        private double _height;
        private double _minHeight;
        private ResizeMode _resizeMode;
        private bool _showInTaskbar;
        private Visibility _visibility;
        private Visibility _headerVisibility;

        private string _background;
        private string _headerBackground;

        /// <summary>
        /// Starts as an empty collection in the constructor; replacing it through PluginViews
        /// raises a change notification so bindings pick up the new collection.
        /// </summary>
        private ObservableCollection<PluginUserControl> _pluginViews;

        /// <summary>
        /// Constructs an instance of the ViewModel that handles different popup windows.
        /// </summary>
        public MainViewModel()
        {
            _log.Debug("ctor");

            MainMenu = new MenuViewModel();
            UccSelection = new UccSelectionViewModel();
            Numpad = new NumpadViewModel();
            HeaderNotifications = new HeaderNotificationsViewModel();
            AgentOverviewViewModel = new AgentOverviewViewModel();
            // CallStatisticsViewModel and WrapupViewModel come from the Ioc.Default container, as
            // whatever its registration provides. The other child view models are created here and
            // belong to this instance.
            CallStatisticsViewModel = Ioc.Default.GetRequiredService<CallStatisticsViewModel>();
            CallHistoryOverviewViewModel = new CallHistoryOverviewViewModel();
            WrapupViewModel = Ioc.Default.GetRequiredService<WrapupViewModel>();

            PluginViews = new ObservableCollection<PluginUserControl>();

            CloseApplicationCommand = new RelayCommand(CloseApplicationAction);
            CollapseApplicationCommand = new RelayCommand(CollapseApplicationAction);

            // The service is registered as a server here and is not kept in a field after the
            // constructor ends.
            var pipelineService = new PipelineService();
            pipelineService.RegisterServer();

            // WeakReferenceMessenger holds recipients weakly, so these registrations do not by
            // themselves keep this view model alive.
            WeakReferenceMessenger.Default.Register<HeaderNotificationFeedbackMessage>(this, HeaderNotificationFeedbackAction);

            WeakReferenceMessenger.Default.Register<CollapsedMessage>(this, OnCollapsedMessage);
            WeakReferenceMessenger.Default.Register<TrayIconMessage>(this, OnCloseSnapper);

            // Set on the field without a notification. The UI therefore starts collapsed, and a
            // first CollapsedMessage asking for collapsed is ignored by the equality check in
            // OnCollapsedMessage.
            _isCollapsed = true;
        }

        /// <summary>
        /// Gets the <see cref="ICommand"/> responsible for closing the application.
        /// </summary>
        public ICommand CloseApplicationCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> responsible for collapsing the application.
        /// </summary>
        public ICommand CollapseApplicationCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> responsible for minimizing the application.
        /// </summary>
        public ICommand MinimizedApplicationCommand { get; private set; }

        /// <summary>
        /// Gets or sets whether the Snapper client UI is collapsed.
        /// </summary>
        public bool IsCollapsed { get { return _isCollapsed; } set { _isCollapsed = value; OnPropertyChanged(nameof(IsCollapsed)); } }

        /// <summary>
        /// Gets or sets the width of the client element.
        /// </summary>
        public double Width { get { return _width; } set { _width = value; OnPropertyChanged(nameof(Width)); } }

        /// <summary>
        /// Gets or sets the height of the client element.
        /// </summary>
        public double Height { get { return _height; } set { _height = value; OnPropertyChanged(nameof(Height)); } }

        public ResizeMode ResizeMode { get { return _resizeMode; } set { _resizeMode = value; OnPropertyChanged(nameof(ResizeMode)); } }

        public bool ShowInTaskbar { get { return _showInTaskbar; } set { _showInTaskbar = value; OnPropertyChanged(nameof(ShowInTaskbar)); } }

        public double MinHeight { get { return _minHeight; } set { _minHeight = value; OnPropertyChanged(nameof(MinHeight)); } }

        /// <summary>
        /// Gets or sets the visibility of the client element.
        /// </summary>
        public Visibility Visibility { get { return _visibility; } set { _visibility = value; OnPropertyChanged(nameof(Visibility)); HeaderVisibility = value; } }

        public Visibility HeaderVisibility
        {
            get
            {
                return _headerVisibility;
            }
            set
            {
                // With a horizontal main menu the header is forced visible whatever is assigned,
                // which includes the value pushed in by the Visibility setter.
                _headerVisibility = MainMenu.Orientation == Orientation.Horizontal ? Visibility.Visible : value;
                OnPropertyChanged(nameof(HeaderVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the client element's background.
        /// </summary>
        public string Background { get { return _background; } set { _background = value; OnPropertyChanged(nameof(Background)); } }

        /// <summary>
        /// Gets or sets the client elment's header background.
        /// </summary>
        public string HeaderBackground { get { return _headerBackground; } set { _headerBackground = MainMenu.Orientation == Orientation.Horizontal ? "#434552" : value; OnPropertyChanged(nameof(HeaderBackground)); } }

        /// <summary>
        /// Gets the MenuViewModel of the client.
        /// </summary>
        public MenuViewModel MainMenu { get; }

        /// <summary>
        /// Gets the UccSelectionViewModel of the client.
        /// </summary>
        public UccSelectionViewModel UccSelection { get; }

        /// <summary>
        /// Gets the NumpadViewModel of the client.
        /// </summary>
        public NumpadViewModel Numpad { get; }

        /// <summary>
        /// Gets the HeaderNotificationsViewModel of the client.
        /// </summary>
        public HeaderNotificationsViewModel HeaderNotifications { get; }

        /// <summary>
        /// Gets the AgentOverviewViewModel of the client.
        /// </summary>
        public AgentOverviewViewModel AgentOverviewViewModel { get; private set; }

        /// <summary>
        /// Gets the CallStatisticsViewModel of the client.
        /// </summary>
        public CallStatisticsViewModel CallStatisticsViewModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="CallHistoryOverviewViewModel"/> of the client.
        /// </summary>
        public CallHistoryOverviewViewModel CallHistoryOverviewViewModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="WrapupViewModel"/> of the client.
        /// </summary>
        public WrapupViewModel WrapupViewModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="AdvancedStatisticsOverviewViewModel"/> of the client.
        /// </summary>
        public AdvancedStatisticsOverviewViewModel AdvancedStatisticsOverviewViewModel => Ioc.Default.GetRequiredService<AdvancedStatisticsOverviewViewModel>();

        public ObservableCollection<PluginUserControl> PluginViews { get { return _pluginViews; } set { _pluginViews = value; OnPropertyChanged(nameof(PluginViews)); } }

        /// <summary>
        /// Initializes the ViewModel.
        /// </summary>
        /// <param name="identityService"><see cref="IIdentityService"/> which control user identities.</param>
        /// <param name="uccService">A <see cref="UccService"/> which handles UCC information.</param>
        public void Initialize(IIdentityService identityService, UccService uccService)
        {
            // Must run before the menu is shown, because GetMenuItems resolves the dashboard view
            // model and the configuration service from the container.
            _log.Debug();

            MainMenu.Initialize(GetMenuItems());
            UccSelection.Initialize(uccService);
            Numpad.Initialize(identityService, uccService);
        }

        /// <summary>
        /// Gets the <see cref="MenuItemViewModel"/> of the Wrap-Up when the setting is enabled.
        /// </summary>
        public MenuItemViewModel GetAddOnMenuItemWrapUp()
        {
            // Produced on its own as well as from GetMenuItems, so a caller can add the wrap-up
            // entry to a menu later.
            return CreateMenuItemViewModel(GetResource("Title_WrapUp"), new WrapUpIcon(), WrapupViewModel, OpenMenuOption.WrapUp, "#FFFFFF");
        }

        public MenuItemViewModel GetAddOnMenuItemAdvancedStatistics()
        {
            // The advanced statistics view model is looked up in the container each time the
            // property is read, not cached here.
            return CreateMenuItemViewModel(GetResource("Title_AdvStatistics"), new AdvStatisticsIcon(), AdvancedStatisticsOverviewViewModel, OpenMenuOption.AdvancedStatistics, "#FFFFFF");
        }

        /// <summary>
        /// Every menu item starts unselected, and white is used unless another color is passed.
        /// </summary>
        private static MenuItemViewModel CreateMenuItemViewModel(string title, object content, ObservableRecipient viewModel, OpenMenuOption identifier, string color = "#FFFFFF")
        {
            return new MenuItemViewModel(title, color)
            {
                Content = content,
                ViewModel = viewModel,
                Identifier = identifier,
                Selected = false
            };
        }

        private static string GetResource(string key)
        {
            // ResourceManager.GetString returns null for a key it cannot find, so a missing title
            // yields a null menu title.
            return Resourses.ResourceManager.GetString(key, Thread.CurrentThread.CurrentUICulture);
        }

        private IEnumerable<MenuItemViewModel> GetMenuItems()
        {
            DashboardViewModel dashboardViewModel = Ioc.Default.GetRequiredService<DashboardViewModel>();
            // The general configuration module supplies the two feature switches checked below.
            ConfigModule configModule = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;

            MenuItemViewModel dashboardMenuItem = CreateMenuItemViewModel(GetResource("Title_Dashboard"), new DashboardIcon(), dashboardViewModel, OpenMenuOption.Dashboard, "#FFFFFF");
            // Each base entry's notification counter starts at the text "0".
            dashboardMenuItem.NotificationText = "0";

            MenuItemViewModel agentOverviewMenuItem = CreateMenuItemViewModel(GetResource("Title_AgentOverview"), new AgentsIcon(), AgentOverviewViewModel, OpenMenuOption.AgentStatistics, "#FFFFFF");
            agentOverviewMenuItem.NotificationText = "0";

            MenuItemViewModel callOverviewMenuItem = CreateMenuItemViewModel(GetResource("Title_CallOverview"), new CallsIcon(), CallStatisticsViewModel, OpenMenuOption.CallStatistics, "#FFFFFF");
            callOverviewMenuItem.NotificationText = "0";

            MenuItemViewModel callHistoryMenuItem = CreateMenuItemViewModel(GetResource("Title_CallHistory"), new CallHistoryIcon(), CallHistoryOverviewViewModel, OpenMenuOption.CallHistory, "#FFFFFF");
            callHistoryMenuItem.NotificationText = "0";

            List<MenuItemViewModel> menuItems = new List<MenuItemViewModel>()
            {
                dashboardMenuItem,
                agentOverviewMenuItem,
                callOverviewMenuItem,
                callHistoryMenuItem
            };

            if (configModule.GetBool(_SHOW_WRAP_UP_MENU_BUTTON))
            {
                // Inserting at index 3 places wrap-up before call history. The order becomes
                // dashboard, agents, calls, wrap-up, call history, with advanced statistics
                // appended after them when enabled.
                menuItems.Insert(3, GetAddOnMenuItemWrapUp());
            }

            if (configModule.GetBool(_ENABLE_ADVANCED_STATISTICS))
            {
                menuItems.Add(GetAddOnMenuItemAdvancedStatistics());
            }

            return menuItems;
        }

        /// <summary>
        /// Refuses to close while a screen recording is running or an upload is still progressing,
        /// sending a warning notification instead. Otherwise it tears down in sequence and ends by
        /// shutting down the dispatcher. The method is async void, so callers cannot await it.
        /// </summary>
        private async void CloseApplication()
        {
            _log.Debug();

            SharePointFileUploadInfo sharePointUploadFileInfo = Ioc.Default.GetRequiredService<ScreenRecordingService>().SharePointFileUploadInfo;

            // A recording in progress blocks closing outright. The user only sees the warning, and
            // nothing is torn down.
            if (sharePointUploadFileInfo.IsRecording)
            {
                HeaderNotificationMessage message = new HeaderNotificationMessage(
                   NotificationType.Warning,
                   Resourses.ResourceManager.GetString("ScreenRecorder_Recording", Thread.CurrentThread.CurrentUICulture),
                   action: ChangeActionType.None
                );

                WeakReferenceMessenger.Default.Send(message);

                return;
            }

            // An upload whose connection has failed does not block closing; only an active,
            // connected upload does.
            if (sharePointUploadFileInfo.IsUploading && !sharePointUploadFileInfo.ConnectionFailed)
            {
                // When the upload info is flagged deprecated, the warning carries no progress.
                // Otherwise the current UploadProcess value is appended after a space.
                HeaderNotificationMessage message = sharePointUploadFileInfo.IsDeprecated ? new HeaderNotificationMessage(
                   NotificationType.Warning,
                   Resourses.ResourceManager.GetString("SharePoint_UploadInterruption", Thread.CurrentThread.CurrentUICulture),
                   action: ChangeActionType.None
                ) : new HeaderNotificationMessage(
                   NotificationType.Warning,
                   Resourses.ResourceManager.GetString("SharePoint_UploadInterruptionProcess", Thread.CurrentThread.CurrentUICulture) + " " + sharePointUploadFileInfo.UploadProcess,
                   action: ChangeActionType.None
                );

                WeakReferenceMessenger.Default.Send(message);

                return;
            }

            //empty editor clears memory
            MainMenu.CurrentPageViewModel = null;

            // The tray icon is disposed before the logout and presence updates are awaited.
            Ioc.Default.GetRequiredService<TrayIconService>().Dispose();

            // The logout is awaited before detaching from the client integration and updating
            // agent presence.
            await Ioc.Default.GetRequiredService<ISecurityService>().ServiceLogoutAsync(true);

            ClientIntegrationService clientIntegrationService = Ioc.Default.GetRequiredService<ClientIntegrationService>();
            AgentService agentService = Ioc.Default.GetRequiredService<AgentService>();
            clientIntegrationService.DetachFromClient();

            // Presence is updated after DetachFromClient and before the application registration
            // is removed.
            await agentService.UpdateAgentPresenceAsync(true);

            Ioc.Default.GetRequiredService<ClientService>().RemoveApplicationRegistration();

            // InvokeShutdown stops the WPF dispatcher; it runs only after every awaited step above
            // has completed.
            Application.Current.Dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Does not close anything itself. It sends a warning notification tagged with a
        /// NotificationSource, and the close happens only when HeaderNotificationFeedbackAction
        /// receives feedback for that source.
        /// </summary>
        private void CloseApplicationAction()
        {
            _log.Debug();

            string confirmMessage = Resourses.ResourceManager.GetString("Service_ConfirmButton_Message_CloseSnapperConfirmation", CultureInfo.CurrentUICulture);
            // This name must match the case-insensitive check in HeaderNotificationFeedbackAction,
            // or confirming the dialog will not close the application.
            NotificationSource notificationSource = new NotificationSource("ConfirmCloseSnapperCommand", "");
            HeaderNotificationMessage message = new HeaderNotificationMessage(
               NotificationType.Warning,
               confirmMessage,
               source: notificationSource,
               action: ChangeActionType.None
            );

            WeakReferenceMessenger.Default.Send(message);
        }

        private void CollapseApplicationAction()
        {
            _log.Debug();

            // Asks for the opposite of the current state through the messenger. The state changes
            // only when OnCollapsedMessage receives this message, so any other registered
            // recipient sees the same request.
            WeakReferenceMessenger.Default.Send(new CollapsedMessage(this, !_isCollapsed));
        }

        private void OnCollapsedMessage(object recipient, CollapsedMessage message)
        {
            // Ignoring a message that matches the current state avoids resetting backgrounds and
            // visibility again for a repeated request.
            if (_isCollapsed == message.IsCollapsed)
            {
                return;
            }

            IsCollapsed = message.IsCollapsed;
            if (message.IsCollapsed)
            {
                // Collapsing makes both backgrounds transparent and hides the window, although a
                // horizontal menu keeps the header visible with its dark background. Expanding
                // restores the fixed colors. Setting Visibility also pushes the same value into
                // HeaderVisibility.
                HeaderBackground = "Transparent";
                Background = "Transparent";
                Visibility = Visibility.Collapsed;
            }
            else
            {
                Background = "#EFF1F5";
                HeaderBackground = "#434552";
                Visibility = Visibility.Visible;
            }
        }

        private void OnCloseSnapper(object recipient, TrayIconMessage message)
        {
            // Only the exact, case-sensitive command "close" from the tray starts shutdown; it
            // skips the confirmation notification but still passes the recording and upload checks
            // in CloseApplication.
            if (message.Command == "close")
            {
                this.CloseApplication();
            }
        }

        private void HeaderNotificationFeedbackAction(object recipient, HeaderNotificationFeedbackMessage? message)
        {
            _log.Debug();

            NotificationSource notificationSource = (NotificationSource?)message.Target;
            // Feedback for any other notification is ignored, so only the close confirmation
            // started by CloseApplicationAction leads to CloseApplication.
            if (message is null || notificationSource is null || !notificationSource.Name.Equals("ConfirmCloseSnapperCommand", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            this.CloseApplication();
        }
    }
}
