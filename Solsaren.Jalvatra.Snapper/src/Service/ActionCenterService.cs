/*
 * Turns toast notification activation messages into Action Center calls, depending on both the
 * Windows version and the EnableDesktopNotifications setting. The constructor reads the setting
 * and checks the version from the registry. When the check fails, it returns early: no control is
 * created, no configuration changes are observed and no handler is registered. Otherwise it
 * subscribes to configuration commits, creates the ActionCenterControl and registers the message
 * handler if the setting is on. OnCommitUpdateEvent then registers or unregisters the handler as
 * the setting flips. The handler dispatches on the message target and reads positional arguments
 * from an object array.
 */
#nullable enable

using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.ActionCenter;
using Solsaren.Jalvatra.Snapper.ActionCenter.Messages;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Messages;

namespace Solsaren.Jalvatra.Snapper.Service
{
    public class ActionCenterService
    {
        #region Fields

        private static readonly Logger _log = new Logger(nameof(ActionCenterService));
        /// <summary>
        /// Null when the version check fails. The handlers dereference it with ! because they can
        /// only be registered after it is assigned.
        /// </summary>
        private ActionCenterControl? ActionCenterControl { get; set; }
        /// <summary>
        /// Holds the setting's last known value, so registration changes only on a real transition
        /// and the same recipient is never registered twice for the message type.
        /// </summary>
        private bool _isEnabledDesktopNotifications;

        #endregion Fields

        public ActionCenterService()
        {
            _log.Debug("ctor", null, ".ctor");
            var toastConfig = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
            _isEnabledDesktopNotifications = toastConfig.GetBool("EnableDesktopNotifications");

            // Set once here; there is no later path that re-enables a service that failed the
            // check.
            this.IsServiceEnabled = CheckWindowsVersion();
            if (!IsServiceEnabled)
            {
                if (_isEnabledDesktopNotifications)
                {
                    _log.Warn(nameof(ActionCenterService) + " - EnableDesktopNotifications is enabled but Windows version is lower than 10... Disabling Service", null, ".ctor");
                    WeakReferenceMessenger.Default.Send(new HeaderNotificationMessage(Client.GUI.Components.Enum.NotificationType.Warning, Snapper.Resources.Properties.Resources.Service_WindowsVersionNotSupported, Client.GUI.Components.Enum.ChangeActionType.AddMessage));
                }
                else
                    _log.Info(nameof(ActionCenterService) + " - Your Windows version is lower than 10... Disabling Service", null, ".ctor");
                // Returning here leaves ActionCenterControl null and skips the config
                // subscription, so toggling the setting later has no effect.
                return;
            }

            toastConfig.CommitUpdateEvent += new EventHandler<Jalvatra.Configuration.CommitUpdateEventArgs>(OnCommitUpdateEvent);
            ActionCenterControl = new ActionCenterControl();

            // When the setting is off at startup, registration is deferred to OnCommitUpdateEvent.
            if (_isEnabledDesktopNotifications)
                WeakReferenceMessenger.Default.Register<ToastNotificationActivationMessage>(this, new MessageHandler<object, ToastNotificationActivationMessage>(ToastNotificationActivationAction));
        }

        /// <summary>
        /// Get a value indicating whether the service is enabled or not.
        /// </summary>
        public bool IsServiceEnabled { get; }

        private bool CheckWindowsVersion()
        {
            _log.Debug(nameof(CheckWindowsVersion), null, nameof(CheckWindowsVersion));
            try
            {
                // Takes the first run of digits in ProductName, e.g. "Windows 10 Pro" gives 10 and
                // "Windows 7 Ultimate" gives 7. A missing key or value, or a name with no digits,
                // throws and lands in the catch.
                string windowsVersion = Regex.Match((string) Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion")!.GetValue("ProductName")!, "\\d+").Value;
                int windowsVersionNumber = int.Parse(windowsVersion);
                if (windowsVersionNumber < 10)
                {
                    _log.Warn(nameof(CheckWindowsVersion) + $" - You need Windows 10 or higher, Windows version: {windowsVersionNumber}", null, nameof(CheckWindowsVersion));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // A failed check counts as supported, so the service stays enabled.
                _log.Error(nameof(CheckWindowsVersion) + " - Windows version couldn't be checked... Resume Service",ex,nameof(CheckWindowsVersion));
                return true;
            }
        }

        private void ToastNotificationActivationAction(object recipient, ToastNotificationActivationMessage message)
        {
            try
            {
                // Arguments must be an object array. A wrong shape or element type throws an
                // InvalidCastException or an index error, which the catch below only logs.
                var messageArguments = (object[])message.Arguments;
                switch (message.Target)
                {
                    case "DefaultNotification":
                        // Expects two strings at indexes 0 and 1.
                        ActionCenterControl!.SendDefaultNotification((string)messageArguments[0], (string)messageArguments[1]);
                        break;
                    case "ConfirmNotification":
                        ActionCenterControl!.SendConfirmNotification((string)((object[])message.Arguments)[0], (string)messageArguments[1], (string)messageArguments[2], (string)messageArguments[3], (string)messageArguments[4], (string)messageArguments[5]);
                        break;
                    case "Wrapup":
                        // Index 0 is the backup time and index 1 chooses between updating and
                        // starting the timer. Index 2, a TimeSpan, is read only on the update
                        // path.
                        var backupTime = (TimeSpan)messageArguments[0];
                        var updateWrapUpNotificationTimer = (bool)messageArguments[1];
                        if (updateWrapUpNotificationTimer)
                            ActionCenterControl!.SendUpdateWrapUpNotificationTimer(backupTime, (TimeSpan)messageArguments[2]);
                        else
                            ActionCenterControl!.SendStartWrapUpNotificationTimer(backupTime);
                        break;
                    // Both delete targets clear the entire notification history.
                    case "DeleteWrapup":
                        ActionCenterControl!.ActionCenterNotificationHistory.Clear();
                        break;
                    case "DeleteAll":
                        ActionCenterControl!.ActionCenterNotificationHistory.Clear();
                        break;
                    default:
                        _log.Warn("Message target is unknown", null, nameof(ToastNotificationActivationAction));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the message text is logged; the exception object is not passed on.
                _log.Error(ex.Message, null, nameof(ToastNotificationActivationAction));
            }
        }

        /// <summary>
        /// Everytime someone modifies a value settings on configurations event is triggered.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">CommitUpdateEventArgs.</param>
        private void OnCommitUpdateEvent(object? sender, Jalvatra.Configuration.CommitUpdateEventArgs eventArgs)
        {
            // A null or empty update list is ignored.
            if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
            {
                // Picks the first value change for the setting, matching its name without regard
                // to case. Other updates in the same commit are ignored.
                var groupUpdateType = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == Jalvatra.Configuration.UpdateType.ItemValueChanged && u.ConfigurableItem.Name.Equals("EnableDesktopNotifications", StringComparison.OrdinalIgnoreCase));

                if (groupUpdateType != null)
                {
                    // bool.Parse accepts "true" or "false" in any case and throws on anything
                    // else.
                    bool _isEnabledDesktopNotificationsUpdated = bool.Parse((groupUpdateType.ConfigurableItem as Jalvatra.Configuration.ConfigurableValue)!.Value);

                    // Only an off-to-on or on-to-off change acts; a commit that repeats the
                    // current value changes nothing.
                    if (!_isEnabledDesktopNotifications && _isEnabledDesktopNotificationsUpdated)
                    {
                        _isEnabledDesktopNotifications = _isEnabledDesktopNotificationsUpdated;
                        WeakReferenceMessenger.Default.Register<ToastNotificationActivationMessage>(this, new MessageHandler<object, ToastNotificationActivationMessage>(ToastNotificationActivationAction));
                    }
                    else if (_isEnabledDesktopNotifications && !_isEnabledDesktopNotificationsUpdated)
                    {
                        _isEnabledDesktopNotifications = _isEnabledDesktopNotificationsUpdated;
                        // Removes this recipient's handler for the message type, so activations
                        // are dropped until the setting is turned back on.
                        WeakReferenceMessenger.Default.Unregister<ToastNotificationActivationMessage>(this);
                    }
                }
            }
        }
    }
}
