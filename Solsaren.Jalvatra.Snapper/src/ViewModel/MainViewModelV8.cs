/*
 * View model for a borderless popup window placed at the bottom-right of the desktop work area,
 * which shows one page at a time in a single content slot. InitAsync must run before the other
 * members are used: it resolves services from the Ioc container, wires the dashboard child view
 * models, and creates the window, the page instances and the timers that most other methods
 * dereference. SelectedItem holds the visible page. _backupSelectedPage remembers the page to
 * restore when the MePerson or Numpad overlay closes, since those overlays map to null pages. The
 * window is shown and hidden through CheckVisibilityOfPopupMenu, working together with the
 * deactivation handler and a 200 ms timer.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.View;
using Timer = System.Timers.Timer;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class MainViewModelV8 : ObservableRecipient
    {
        private static readonly Generic.Logger _log = new Generic.Logger(nameof(MainViewModelV8), false);

        #region Private Members

        /// <summary>
        /// Started when the window loses focus and hides; after 200 ms it sets _isDeactivated so
        /// the next toggle reopens the window instead of hiding it again.
        /// </summary>
        private DispatcherTimer _deactivateTimer;
        /// <summary>
        /// One-shot 2000 ms window for counting clicks; when it elapses, _eastereggCounter is reset
        /// to 0.
        /// </summary>
        private Timer _eastereggTimer;
        private int _eastereggCounter;
        private bool _easteregg;
        /// <summary>
        /// Records what the last toggle decided, not whether the window is actually visible; hiding
        /// on deactivation leaves it true.
        /// </summary>
        private bool _isOpen;
        private bool _isDeactivated;
        private bool _enableAdvancedStatistics;
        private bool _isScrolling;
        /// <summary>
        /// Keeps IsScrolling true until 1000 ms after the most recent scroll, because each scroll
        /// restarts it.
        /// </summary>
        private DispatcherTimer _hideButtonTimer;

        private MainViewModel _mainViewModel;
        private DashboardViewModel _dashboardViewModel;
        private ICallOnBehalfManager _callOnBehalfManager;
        private SettingsOverviewViewModelV8 _settingsOverviewViewModel;
        private AgentService _agentService;
        private IIdentityService _identityService;
        private IDciManager _dciManager;
        private UccService _uccService;
        private WrapUpService _wrapUpService;

        /// <summary>
        /// Pages are created once in InitAsync and reused, so switching back to a page shows the
        /// same instance with its state. MePerson and Numpad map to null, which empties the content
        /// slot while those overlays are shown.
        /// </summary>
        private Dictionary<SnapperV8PageView, UserControl> _pageDictionary;
        private UserControl _selectedPage;
        /// <summary>
        /// Page to restore when an overlay closes; null when there is nothing to restore.
        /// </summary>
        private UserControl _backupSelectedPage;

        #endregion

        #region Constructor

        public MainViewModelV8()
        {
            _log.Debug("ctor", instance: ".ctor");

            UserInfo = new UserInfoViewModel();
            MePerson = new MePersonViewModel();
            DesktopNotifications = new DesktopNotificationsViewModel();
            ChangeToViewCommand = new RelayCommand<SnapperV8PageView>(ChangeToViewAction);
            MePersonCommand = new RelayCommand(MePersonAction);
            NumpadCommand = new RelayCommand(NumpadAction);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raised by CheckIsNumpadOpen after the numpad closes and the previous page has been
        /// restored.
        /// </summary>
        public event EventHandler NumpadCloseCommand;

        public MainViewModel MainViewModel
        {
            get => _mainViewModel;
        }

        public DashboardViewModel DashboardViewModel
        {
            get => _dashboardViewModel;
        }

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public UserControl SelectedItem
        {
            set
            {
                _selectedPage = value;
                OnPropertyChanged();
            }
            get => _selectedPage;
        }

        public UserInfoViewModel UserInfo { get; }

        public MePersonViewModel MePerson { get; }

        public DesktopNotificationsViewModel DesktopNotifications { get; }

        public ICommand ChangeToViewCommand { get; private set; }

        public ICommand MePersonCommand { get; private set; }

        public ICommand NumpadCommand { get; private set; }

        [Browsable(false)]
        public bool Easteregg
        {
            get => _easteregg;
            set
            {
                _easteregg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stopping and then starting the timer resets its countdown, so the 1000 ms is counted
        /// from the latest scroll. This needs _hideButtonTimer, which InitAsync creates.
        /// </summary>
        public bool IsScrolling
        {
            get => _isScrolling;
            set
            {
                _isScrolling = value;
                if (_isScrolling)
                {
                    _hideButtonTimer.Stop();
                    _hideButtonTimer.Start();
                }

                OnPropertyChanged();
            }
        }

        public bool EnableAdvancedStatistics
        {
            get => _enableAdvancedStatistics;
            set
            {
                _enableAdvancedStatistics = value;
                OnPropertyChanged();
            }
        }

        internal View.MainWindowV8 MainWindowV8 { get; set; }

        internal ScrollViewer ScrollViewer { get; set; }

        /// <summary>
        /// Returns false until InitAsync has resolved the identity service.
        /// </summary>
        private bool IsLoggedOn
        {
            get
            {
                if (_identityService == null)
                {
                    return false;
                }

                return _identityService.IsLoggedOn;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The steps run in a set order. Wrap-up is initialized before CheckWrapupIsStarted reads
        /// it, and the window exists before SetPopupWindowLocation sizes against it. The page
        /// dictionary and timers are created only after the awaited reason-code initialization
        /// completes.
        /// </summary>
        public async Task InitAsync()
        {
            _agentService = Ioc.Default.GetRequiredService<AgentService>();
            _identityService = Ioc.Default.GetRequiredService<IIdentityService>();
            _dciManager = Ioc.Default.GetRequiredService<IDciManager>();
            _uccService = Ioc.Default.GetRequiredService<UccService>();
            _wrapUpService = Ioc.Default.GetRequiredService<WrapUpService>();

            _mainViewModel = Ioc.Default.GetRequiredService<MainViewModel>();
            _mainViewModel.Numpad.PropertyChanged += OnNumpadPropertyChanged;

            _dashboardViewModel = Ioc.Default.GetRequiredService<DashboardViewModel>();
            _callOnBehalfManager = Ioc.Default.GetRequiredService<ICallOnBehalfManager>();
            _settingsOverviewViewModel = Ioc.Default.GetRequiredService<SettingsOverviewViewModelV8>();
            var generalConfig = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
            generalConfig.CommitUpdateEvent += OnCommitUpdateEvent;
            // Reads only the initial value here; later changes arrive through OnCommitUpdateEvent.
            EnableAdvancedStatistics =
                generalConfig.GetBool("EnableAdvancedStatistics");
            _dashboardViewModel.AgentStatistics.Initialize(_agentService);
            _dashboardViewModel.CallOnBehalf.Initialize(_callOnBehalfManager, _identityService);
            await _dashboardViewModel.ReasonCodes.InitializeAsync(_identityService);
            _dashboardViewModel.Wrapup.Initialize(_wrapUpService, _identityService);
            _dashboardViewModel.Wrapup.PropertyChanged += OnWrapupPropertyChanged;
            UserInfo.Initialize(_identityService);
            MePerson.Initialize(_identityService, this);
            CheckWrapupIsStarted();

            // Manual startup location lets the Left and Top values computed in
            // SetPopupWindowLocation take effect; the window has no chrome and no taskbar entry.
            MainWindowV8 = new MainWindowV8
            {
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                WindowStartupLocation = WindowStartupLocation.Manual
            };

            SetPopupWindowLocation();
            // Repositions the window whenever the system work area changes.
            SystemParameters.StaticPropertyChanged += OnSystemParametersStaticPropertyChanged;

            _pageDictionary = new Dictionary<SnapperV8PageView, UserControl>
            {
                { SnapperV8PageView.Dashboard, new DashboardV8() },
                { SnapperV8PageView.AgentOverview, new AgentOverviewV8() },
                { SnapperV8PageView.CallOverview, new CallOverviewV8() },
                { SnapperV8PageView.AdvancedStatistics, new AdvancedStatisticsOverviewV8() },
                { SnapperV8PageView.CallHistory, new CallHistoryOverviewV8() },
                { SnapperV8PageView.MePerson, null },
                { SnapperV8PageView.Numpad, null }
            };

            _hideButtonTimer = new DispatcherTimer(DispatcherPriority.Background);
            _hideButtonTimer.Interval = TimeSpan.FromMilliseconds(1000);
            _hideButtonTimer.Tick += OnHideButtonTimerTick;

            _deactivateTimer = new DispatcherTimer(DispatcherPriority.Background);
            _deactivateTimer.Interval = TimeSpan.FromMilliseconds(200);
            _deactivateTimer.Tick += OnDeactivateTimerTick;

            _eastereggTimer = new Timer(2000);
            _eastereggTimer.Elapsed += OnEasterEggTimerElapsed;
            _eastereggTimer.AutoReset = false;
        }

        /// <summary>
        /// Toggle logic: normally the state flips, so open becomes hide and hidden becomes open. If
        /// the window was hidden by losing focus more than 200 ms earlier, _isDeactivated forces it
        /// open. A toggle arriving within those 200 ms still sees _isOpen true, so it resolves to
        /// hide and the window stays hidden. Failures are only logged, as their message.
        /// </summary>
        internal void CheckVisibilityOfPopupMenu()
        {
            try
            {
                _isOpen = _isDeactivated || !_isOpen;

                if (_isOpen)
                {
                    OpenSnapper();
                }
                else
                {
                    HideSnapper();
                }

                _isDeactivated = false;
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message, instance: nameof(CheckVisibilityOfPopupMenu));
            }
        }

        #endregion

        #region Internal Methods

        internal void HideSnapper()
        {
            MainWindowV8.Hide();
        }

        /// <summary>
        /// When staysOpen is true, losing focus no longer hides the window and it stops being
        /// topmost. Otherwise focus loss hides it, and it is brought to the front and activated.
        /// </summary>
        internal void AddOrRemoveDeactivatedEventHandler(bool staysOpen)
        {
            if (staysOpen)
            {
                MainWindowV8.Deactivated -= OnDeactivate;
                MainWindowV8.Topmost = false;
            }
            else
            {
                MainWindowV8.Deactivated += OnDeactivate;
                MainWindowV8.Topmost = true;
                ActivateWindow();
            }
        }

        /// <summary>
        /// Opening MePerson first sets the numpad closed, so any page restore triggered by that
        /// change runs before CloseView saves the current page as the backup.
        /// </summary>
        internal void MePersonAction()
        {
            MePerson.IsOpen = !MePerson.IsOpen;
            if (MePerson.IsOpen)
            {
                MainViewModel.Numpad.IsNumpadOpenV8 = false;
                CloseView(SnapperV8PageView.MePerson);
            }
            else
            {
                OpenView();
            }
        }

        /// <summary>
        /// Both this direct call and OnNumpadPropertyChanged lead to CheckIsNumpadOpen.
        /// </summary>
        internal void NumpadAction()
        {
            MainViewModel.Numpad.IsNumpadOpenV8 = !_mainViewModel.Numpad.IsNumpadOpenV8;
            CheckIsNumpadOpen();
        }

        internal void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The boxed new value is compared as text, so a bool true arrives here as "True" and
            // matches case-insensitively.
            var newVisibility = args.NewValue.ToString();
            if (newVisibility.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
            {
                ActivateWindow();
            }
        }

        internal void OnLoaded(object sender, RoutedEventArgs args)
        {
            StartView();
        }

        internal void OnDeactivate(object sender, System.EventArgs e)
        {
            HideSnapper();
            _deactivateTimer.Start();
        }

        internal void OnScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            // Scrolling back to offset 0 does not set the flag. The source must be exactly a
            // ScrollViewer; a subclass does not qualify.
            if (args.VerticalOffset != 0 && args.Source.GetType() == typeof(ScrollViewer))
            {
                IsScrolling = true;
            }
        }

        internal void OnCloseMePerson(object sender, MouseButtonEventArgs args)
        {
            // Restores the saved page only if the overlay was open, but always clears the open
            // flag.
            if (MePerson.IsOpen)
            {
                OpenView();
            }

            MePerson.IsOpen = false;
        }

        /// <summary>
        /// Counts clicks that fall within 2000 ms of each other. Each click before the seventh
        /// restarts the window. On the seventh, the timer stops and Easteregg is true for one
        /// second. An eighth click starts the timer again, and the counter stays above 7 until that
        /// timer resets it to 0 after 2 s.
        /// </summary>
        internal async void OnEasterEgg(object sender, MouseButtonEventArgs args)
        {
            _eastereggCounter++;
            if (_eastereggTimer.Enabled && _eastereggCounter < 7)
            {
                _eastereggTimer.Stop();
                _eastereggTimer.Start();
            }

            if (!_eastereggTimer.Enabled)
            {
                _eastereggTimer.Start();
            }

            if (_eastereggCounter == 7)
            {
                _eastereggTimer.Stop();
                Easteregg = true;
                await Task.Delay(1000);
                Easteregg = false;
            }
        }

        internal void OpenSnapper()
        {
            MainWindowV8.Show();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reselecting the current page does nothing, so the scroll position is kept. A new page
        /// gets its enum value as Tag and scrolls to the top.
        /// </summary>
        private void ChangeToViewAction(SnapperV8PageView page)
        {
            if (SelectedItem == _pageDictionary[page])
            {
                return;
            }

            SelectedItem = _pageDictionary[page];
            SelectedItem.Tag = page;
            if (ScrollViewer != null)
            {
                ScrollViewer.ScrollToTop();
            }
        }

        /// <summary>
        /// Resets to the dashboard, checks its button, and also stores the dashboard as the backup
        /// page.
        /// </summary>
        private void StartView()
        {
            var page = SnapperV8PageView.Dashboard;
            SelectedItem = _pageDictionary[page];
            SelectedItem.Tag = page;
            MainWindowV8.ButtonDashboard.IsChecked = true;
            _backupSelectedPage = _pageDictionary[page];
        }

        /// <summary>
        /// Has three outcomes. With a backup page, it restores that page and clears the backup.
        /// With no backup but a page shown, it only records that page as the backup and the view
        /// stays the same. With neither, it falls back to the dashboard.
        /// </summary>
        private void OpenView()
        {
            if (_backupSelectedPage != null)
            {
                SelectedItem = _backupSelectedPage;
                _backupSelectedPage = null;
            }
            else if (SelectedItem != null)
            {
                _backupSelectedPage = SelectedItem;
            }
            else
            {
                StartView();
            }
        }

        /// <summary>
        /// Saves the backup only when a page is shown. If MePerson is open (selected null, backup
        /// Dashboard) and then the numpad opens, the backup stays Dashboard.
        /// </summary>
        private void CloseView(SnapperV8PageView page)
        {
            if (SelectedItem != null)
            {
                _backupSelectedPage = SelectedItem;
            }

            SelectedItem = _pageDictionary[page];
        }

        private void CheckIsNumpadOpen()
        {
            if (MainViewModel.Numpad.IsNumpadOpenV8)
            {
                CloseView(SnapperV8PageView.Numpad);
            }
            else
            {
                OpenView();
                NumpadCloseCommand.Invoke(this, System.EventArgs.Empty);
            }
        }

        private void ActivateWindow()
        {
            MainWindowV8.Activate();
        }

        private void CheckWrapupIsStarted()
        {
            // Copies InWrapUp() directly into the numpad's flag.
            MainViewModel.Numpad.IsWrapupStarted = _dashboardViewModel.Wrapup.InWrapUp() ? true : false;
        }

        /// <summary>
        /// Aligns the window's bottom-right corner to the work area's bottom-right corner. For
        /// example, a work area with Right 1920 and Bottom 1040 and a window of 400×600 gives Left
        /// 1520 and Top 440.
        /// </summary>
        private void SetPopupWindowLocation()
        {
            System.Windows.Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            MainWindowV8.Left = desktopWorkingArea.Right - MainWindowV8.Width;
            MainWindowV8.Top = desktopWorkingArea.Bottom - MainWindowV8.Height;
        }

        /// <summary>
        /// Fires once per deactivation, because the timer stops itself.
        /// </summary>
        private void OnDeactivateTimerTick(object sender, System.EventArgs e)
        {
            _deactivateTimer.Stop();
            _isDeactivated = true;
        }

        /// <summary>
        /// Ends the scrolling state 1000 ms after the last scroll.
        /// </summary>
        private void OnHideButtonTimerTick(object sender, System.EventArgs e)
        {
            _hideButtonTimer.Stop();
            IsScrolling = false;
        }

        private void OnWrapupPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // The property name is matched case-insensitively, so "Wrapup" or "WrapUp" both
            // refresh the numpad's wrap-up flag.
            if (args.PropertyName.Equals("wrapup", StringComparison.OrdinalIgnoreCase))
            {
                CheckWrapupIsStarted();
            }
        }

        private void OnSystemParametersStaticPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals("workarea", StringComparison.OrdinalIgnoreCase))
            {
                SetPopupWindowLocation();
            }
        }

        private void OnNumpadPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only changes to the numpad's open state drive page switching.
            if (args.PropertyName != "IsNumpadOpenV8")
            {
                return;
            }

            CheckIsNumpadOpen();
        }

        private void OnCommitUpdateEvent(object sender, Jalvatra.Configuration.CommitUpdateEventArgs eventArgs)
        {
            // Uses the first value-type update for EnableAdvancedStatistics; bool.Parse accepts
            // "True" or "false" in any letter case. When the setting turns off and the remembered
            // backup page is the advanced statistics page, StartView replaces both the shown page
            // and the backup with the dashboard.
            if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
            {
                var enableAdvancedStatisticsUpdate = eventArgs.CommitUpdates.FirstOrDefault(u =>
                    u.UpdateType == Jalvatra.Configuration.UpdateType.Value &&
                    u.ConfigurableItem.Name.Equals(
                        "EnableAdvancedStatistics",
                        StringComparison.OrdinalIgnoreCase));
                if (enableAdvancedStatisticsUpdate != null)
                {
                    var advancedStatisticsEnabled =
                        bool.Parse((enableAdvancedStatisticsUpdate
                            .ConfigurableItem as Jalvatra.Configuration.ConfigurableValue).Value);
                    if (EnableAdvancedStatistics != advancedStatisticsEnabled)
                    {
                        EnableAdvancedStatistics = advancedStatisticsEnabled;
                        if (!EnableAdvancedStatistics &&
                            _backupSelectedPage == _pageDictionary[SnapperV8PageView.AdvancedStatistics])
                        {
                            StartView();
                        }
                    }
                }
            }
        }

        private void OnEasterEggTimerElapsed(object sender, System.EventArgs e)
        {
            // Starts a new click sequence once 2000 ms pass without a restart.
            _eastereggCounter = 0;
        }

        #endregion
    }
}
