using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.EventArgs;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;

namespace Solsaren.Jalvatra.Snapper.Service.ClientIntegration;

/// <summary>
/// Keeps the classic window beside the Skype for Business or Teams window ("AttachedToClient") or
/// at the right edge of the primary screen ("AttachedToRightSide"), and tells the window which
/// height to take through ClientHeightChanged: the client window's height while docked to it, -2
/// for the full screen height at the screen edge, and -1 for a free window of the full screen
/// height. Where no client window is found the window stays free.
/// </summary>
public class ClientIntegrationService
{
    private const string _SKYPE_FOR_BUSINESS_PROCESS = "lync";
    private static readonly string[] _SKYPE_FOR_BUSINESS_TITLES = { "Skype for Business", "Lync" };
    private static readonly string[] _TEAMS_PROCESSES = { "Teams", "ms-teams" };

    private static readonly Logger _log = new Logger(nameof(ClientIntegrationService));

    private readonly ConfigModule _generalModule;
    private readonly DispatcherTimer _followTimer;
    private ClientType _clientType;
    private bool _alwaysOnTop;
    private bool _wasOpenedDashboard;
    private Window _window;
    private IntPtr _clientWindow;
    private ClientIntegrationExternal.Rect _clientBounds;

    public ClientIntegrationService()
    {
        _log.Debug("ctor");

        _generalModule = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
        ReadSettings();
        _generalModule.CommitUpdateEvent += OnCommitUpdateEvent;

        // The client window is followed on the UI thread, so the window can be moved directly.
        _followTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(250) };
        _followTimer.Tick += OnFollowTimerTick;
    }

    /// <summary>
    /// Raised with the height the classic window should take, or -1 / -2 for the full screen
    /// height with / without a taskbar entry.
    /// </summary>
    public event EventHandler<ClientHeightChangedEventArgs> ClientHeightChanged;

    public bool SettingAttachedToClient { get; private set; }

    public bool SettingAttachedToRightSide { get; private set; }

    /// <summary>
    /// True while a client window is found and followed.
    /// </summary>
    public bool IsHooked { get; private set; }

    /// <summary>
    /// Docks the window as the settings say. Attached to the client, the client window is looked
    /// up once; if none is found the window is left free until the next call.
    /// </summary>
    public void IntegrateWithClient()
    {
        _log.Debug(nameof(IntegrateWithClient));

        DetachFromClient();

        if (SettingAttachedToClient)
        {
            _clientWindow = FindClientWindow();
            if (_clientWindow != IntPtr.Zero)
            {
                IsHooked = true;
                _clientBounds = default;
                SetTopmost(_alwaysOnTop);
                FollowClient();
                _followTimer.Start();
                return;
            }

            _log.Info(nameof(IntegrateWithClient) + " - no " + _clientType + " window found, the window stays free");
        }
        else if (SettingAttachedToRightSide)
        {
            AttachToRightSide();
            return;
        }

        SetTopmost(false);
        RaiseClientHeightChanged(-1);
    }

    /// <summary>
    /// Stops following the client window; the window stays where it is.
    /// </summary>
    public void DetachFromClient()
    {
        _followTimer.Stop();
        IsHooked = false;
        _clientWindow = IntPtr.Zero;
    }

    /// <summary>
    /// Takes the maximize box from the classic window, which hands in its handle once it has one.
    /// That window is the one docked from then on.
    /// </summary>
    public void DisableMaximizeWindow(IntPtr windowHandle)
    {
        _window = HwndSource.FromHwnd(windowHandle)?.RootVisual as Window;
        ClientIntegrationExternal.RemoveMaximizeBox(windowHandle);
    }

    /// <summary>
    /// Whether the followed client window is shown, neither hidden nor minimized.
    /// </summary>
    public bool ClientWindowVisible()
    {
        return _clientWindow != IntPtr.Zero
            && WindowScrape.Types.HwndObject.IsWindowVisible(_clientWindow)
            && !ClientIntegrationExternal.IsIconic(_clientWindow);
    }

    /// <summary>
    /// The dashboard shows once the agent is signed in, mostly after the client window has come
    /// up. The first time it opens, a window that should be docked to the client but found none at
    /// start looks for it again.
    /// </summary>
    public void CheckWasOpenedDashboard()
    {
        if (_wasOpenedDashboard)
        {
            return;
        }

        _wasOpenedDashboard = true;
        if (SettingAttachedToClient && !IsHooked)
        {
            IntegrateWithClient();
        }
    }

    private void ReadSettings()
    {
        SettingAttachedToClient = _generalModule.GetBool("AttachedToClient");
        SettingAttachedToRightSide = _generalModule.GetBool("AttachedToRightSide");
        _alwaysOnTop = _generalModule.GetBool("AlwaysOnTop");
        // As at start: a missing or unknown client type is Skype for Business.
        System.Enum.TryParse(_generalModule.Value("ClientType")?.Value, out _clientType);
    }

    private IntPtr FindClientWindow()
    {
        if (_clientType == ClientType.Skype4Business)
        {
            var processId = ClientIntegrationHelper.GetProcessIdByName(_SKYPE_FOR_BUSINESS_PROCESS);
            if (processId == 0)
            {
                return IntPtr.Zero;
            }

            return ClientIntegrationHelper.GetOpenWindowsFromProcessId(processId)
                .FirstOrDefault(w => _SKYPE_FOR_BUSINESS_TITLES.Any(t => w.Value.Equals(t, StringComparison.OrdinalIgnoreCase))).Key;
        }

        foreach (var processName in _TEAMS_PROCESSES)
        {
            foreach (var processId in ClientIntegrationHelper.GetProcessesIdByName(processName))
            {
                var teamsWindow = ClientIntegrationHelper.GetTeamsClientWindows(processId).FirstOrDefault();
                if (teamsWindow != null)
                {
                    return teamsWindow.Hwnd;
                }
            }
        }

        return IntPtr.Zero;
    }

    private void OnFollowTimerTick(object sender, System.EventArgs e)
    {
        FollowClient();
    }

    /// <summary>
    /// Puts the window left of the client window, or right of it where the screen has no room on
    /// the left, top-aligned and as high as the client. A hidden or minimized client leaves the
    /// window where it is; a closed one frees it.
    /// </summary>
    private void FollowClient()
    {
        if (!ClientIntegrationExternal.IsWindow(_clientWindow))
        {
            _log.Info(nameof(FollowClient) + " - the client window is gone");
            DetachFromClient();
            SetTopmost(false);
            RaiseClientHeightChanged(-1);
            return;
        }

        if (!ClientWindowVisible() || !ClientIntegrationExternal.GetWindowRect(_clientWindow, out var bounds))
        {
            return;
        }

        if (bounds.Equals(_clientBounds))
        {
            return;
        }

        _clientBounds = bounds;

        var window = GetWindow();
        var fromDevice = window != null ? PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity : Matrix.Identity;
        var topLeft = fromDevice.Transform(new Point(bounds.Left, bounds.Top));
        var bottomRight = fromDevice.Transform(new Point(bounds.Right, bounds.Bottom));

        RaiseClientHeightChanged(bottomRight.Y - topLeft.Y);

        if (window == null)
        {
            return;
        }

        var width = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
        window.Left = topLeft.X - width >= SystemParameters.VirtualScreenLeft ? topLeft.X - width : bottomRight.X;
        window.Top = topLeft.Y;
    }

    private void AttachToRightSide()
    {
        SetTopmost(_alwaysOnTop);
        RaiseClientHeightChanged(-2);

        var window = GetWindow();
        if (window == null)
        {
            return;
        }

        var workArea = SystemParameters.WorkArea;
        var width = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
        window.Left = workArea.Right - width;
        window.Top = workArea.Top;
    }

    private Window GetWindow()
    {
        return _window ?? Application.Current?.MainWindow;
    }

    private void SetTopmost(bool topmost)
    {
        var window = GetWindow();
        if (window != null)
        {
            window.Topmost = topmost;
        }
    }

    private void RaiseClientHeightChanged(double height)
    {
        ClientHeightChanged?.Invoke(this, new ClientHeightChangedEventArgs(height));
    }

    /// <summary>
    /// A change of the docking settings docks the window anew once it is shown.
    /// </summary>
    private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs args)
    {
        if (args.CommitUpdates == null || !args.CommitUpdates.Any(u => u.UpdateType == UpdateType.Modify
            && (u.ConfigurableItem.Name.Equals("AttachedToClient", StringComparison.OrdinalIgnoreCase)
                || u.ConfigurableItem.Name.Equals("AttachedToRightSide", StringComparison.OrdinalIgnoreCase)
                || u.ConfigurableItem.Name.Equals("AlwaysOnTop", StringComparison.OrdinalIgnoreCase))))
        {
            return;
        }

        ReadSettings();
        if (GetWindow()?.IsLoaded == true)
        {
            IntegrateWithClient();
        }
    }
}
