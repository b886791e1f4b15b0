using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Snapper.EventArgs;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Service.ClientIntegration;
using Solsaren.Jalvatra.Snapper.ViewModel;


using Application = System.Windows.Application;
using Visibility = System.Windows.Visibility;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Fixed window width; every resize puts it back to this value, so only the height follows
        /// the client.
        /// </summary>
        private double _width = 830;

        private readonly ClientIntegrationService _clientIntegrationService;
        private readonly Timer _timer;
        private int _clickCount;
        private bool _guiLoaded;
        protected MainViewModel Model => Ioc.Default.GetRequiredService<MainViewModel>();

        public MainWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            SourceInitialized += OnSourceInitialized;
            ContentCtrl.RequestBringIntoView += OnRequestBringIntoView;
            var identityService = Ioc.Default.GetRequiredService<IIdentityService>();
            var uccService = Ioc.Default.GetRequiredService<UccService>();
            _clientIntegrationService = Ioc.Default.GetRequiredService<ClientIntegrationService>();
            _clientIntegrationService.ClientHeightChanged += OnClientHeightChanged;
            
            // The model is initialized before its size and visibility are set, so those values are
            // not overwritten by initialization.
            Model.Initialize(identityService, uccService);

            Model.Width = _width;
            Model.Height = GetMaxHeight();
            Model.ResizeMode = ResizeMode.CanResizeWithGrip;
            Model.ShowInTaskbar = true;
            Model.Visibility = Visibility.Collapsed;
            Model.HeaderVisibility = Visibility.Collapsed;

            Model.Background = "Transparent";
            Model.HeaderBackground = "Transparent";

            _clickCount = 0;
            // The timer does not repeat; each elapse clears the click count, so the seven clicks
            // must land without a two-second gap.
            _timer = new Timer(2000); // Don't change 2 seconds are needed to the user to push 7 times on the logo, before the timer elapsed method is triggered.
            _timer.Elapsed += TimerOnElapsed;
            _timer.AutoReset = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread, and only resets the counter.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            _clickCount = 0;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _guiLoaded = true;
            // Integration is started only after Loaded, when the window has a size; _guiLoaded
            // keeps the right-click paths from starting it earlier.
            _clientIntegrationService.IntegrateWithClient();
        }

        private void OnSourceInitialized(object sender, System.EventArgs args)
        {
            // Disable full screen mode initially
            _clientIntegrationService.DisableMaximizeWindow(new WindowInteropHelper(this).Handle);
        }

        private void DragDropHolder_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    // Dragging is blocked while docked, except when attached to the client and the
                    // client window is hidden, so a docked window cannot be pulled away from its
                    // anchor.
                    if ((_clientIntegrationService.SettingAttachedToRightSide || _clientIntegrationService.SettingAttachedToClient) &&
                        (!_clientIntegrationService.SettingAttachedToClient || _clientIntegrationService.ClientWindowVisible()))
                    {
                        break;
                    }
                    DragMove();
                    break;
                case MouseButton.Right:
                    // A right click re-docks when attached to the right side, or when attached to
                    // the client but not hooked.
                    if (_clientIntegrationService.SettingAttachedToRightSide ||
                        _clientIntegrationService.SettingAttachedToClient && !_clientIntegrationService.IsHooked)
                    {
                        if (_guiLoaded)
                        {
                            _clientIntegrationService.IntegrateWithClient();
                        }
                    }

                    // Undocked windows get their height back to the screen limit instead.
                    if (!_clientIntegrationService.SettingAttachedToClient &&
                        !_clientIntegrationService.SettingAttachedToRightSide)
                    {
                        if (_guiLoaded)
                        {
                            // Reset height of main window
                            Model.Height = GetMaxHeight();
                        }
                    }

                    break;
            }
        }

        private void OnClientHeightChanged(object sender, ClientHeightChangedEventArgs args)
        {
            // Negative heights are signals, not sizes: both resolve to the screen limit, and only
            // -1 keeps the taskbar entry and the resize grip.
            if (args.Height == -1 || args.Height == -2)
            {
                // -1 full screen mode; -2: full screen mode without taskbar
                if (args.Height == -1)
                {
                    Model.ShowInTaskbar = true;
                    Model.ResizeMode = ResizeMode.CanResizeWithGrip;
                }
                else
                {
                    Model.ShowInTaskbar = false;
                    Model.ResizeMode = ResizeMode.NoResize;
                }

                args.Height = GetMaxHeight();
            }
            else
            {
                Model.ShowInTaskbar = false;
                Model.ResizeMode = ResizeMode.NoResize;

                // Client location changed
                // If Snapper is attached to Client window
                //  - When client location change, adjust Snapper location relatively
                // If Snapper is not attached to Client window
                //  - When client location change due to view changed, adjust Snapper location for better position
                if (args.Height > 1040 - 115 && args.Height < 1040 - 105)
                {
                    // Some cases, Client jump 5px vertically
                    if (Model.Height > args.Height)
                    {
                        // Snapper need to set the big height, so client should be set at 925.5 (for taskbar) and body 826
                        // With Picture-in-Picture, the client needs a height of 825
                        args.Height = 1040 - 115; // With margin
                    }
                    else
                    {
                        // Snapper need to set the small height, so client should be set at 935.5 (for taskbar) and 836 (y == 30) (for body)
                        // With Picture-in-Picture, the client needs a height of 835
                        args.Height = 1040 - 105; // With margin
                    }
                }
            }

            Model.Width = _width;
            // Set Height with client window Height
            Model.Height = args.Height;
            
        }

        private void DragDropHolderIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _clickCount++;
            // Each click before the seventh restarts the two-second window, so the count only
            // resets after a pause.
            if (_timer.Enabled && _clickCount < 7) // Don't change 7 is the amount the user needs to push the button
            {
                _timer.Stop();
                _timer.Start();
            }

            if (!_timer.Enabled)
            {
                _timer.Start();
            }

            // Only the seventh click toggles the flag; the count is reset to zero right after.
            if (_clickCount != 7) // Don't change 7 is the amount the user needs to push the button
            {
                return;
            }

            try
            {
                (((sender as Border)?.DataContext as MainViewModel)!).MainMenu.IsLogoActionTriggered =
                    !(((sender as Border)?.DataContext as MainViewModel)!).MainMenu.IsLogoActionTriggered;
                _timer.Stop();
                _clickCount = 0;
            }
            catch
            {
                // ignored
            }
        }

        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // default behaviour is that while in edit mode, when the Facility combobox is selected and EnableExpand="True" (and more cases)
            // the main window slides one-row to the right and becomes off-screen
            e.Handled = true;
        }
        
        /// <summary>
        /// The height is capped at 1040; on shorter screens it is the screen height minus 50, so
        /// 900 gives 850.
        /// </summary>
        private double GetMaxHeight()
        {
            var primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
            if (primaryScreenHeight < 1040)
            {
                return primaryScreenHeight - 50;
            
            }

            return 1040; // Snapper high
        }
    }
}
