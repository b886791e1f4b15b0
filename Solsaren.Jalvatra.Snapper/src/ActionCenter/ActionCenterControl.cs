using System;
using System.Globalization;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Uwp.Notifications;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.ActionCenter.Messages;
using Windows.UI.Notifications;

namespace Solsaren.Jalvatra.Snapper.ActionCenter
{
    /// <summary>
    /// Shows Snapper's notices as Windows toasts and sends the argument of a clicked toast button
    /// back as a ToastNotificationFeedbackMessage. Confirm buttons carry
    /// "Notification_&lt;source name&gt;;&lt;UCC name&gt;", the wrap-up buttons "Wrapup_Increase"
    /// and "Wrapup_Finish"; cancel buttons only dismiss the toast.
    /// </summary>
    public class ActionCenterControl
    {
        #region Fields

        private const string _WRAP_UP_TAG = "Wrapup";
        private const string _GROUP = "Snapper";
        private const string _PROGRESS_VALUE = "progressValue";
        private const string _PROGRESS_VALUE_STRING = "progressValueString";

        private static readonly Logger _log = new Logger(nameof(ActionCenterControl));

        #endregion Fields

        public ActionCenterControl()
        {
            _log.Debug("ctor", null, ".ctor");
            ActionCenterNotificationHistory = new ActionCenterNotificationHistory();
            ToastNotificationManagerCompat.OnActivated += OnToastActivated;
        }

        /// <summary>
        /// The toasts this control has left in the Action Center.
        /// </summary>
        public ActionCenterNotificationHistory ActionCenterNotificationHistory { get; }

        /// <summary>
        /// A toast with a title line and a text, without buttons.
        /// </summary>
        public void SendDefaultNotification(string title, string text)
        {
            _log.Debug(nameof(SendDefaultNotification), null, nameof(SendDefaultNotification));
            new ToastContentBuilder()
                .AddText(title)
                .AddText(text)
                .Show();
        }

        /// <summary>
        /// A toast with a confirm and a cancel button. Only the confirm button answers back: its
        /// argument names the notification source and the UCC it concerns.
        /// </summary>
        public void SendConfirmNotification(string title, string text, string uccName, string sourceName, string confirmText, string cancelText)
        {
            _log.Debug(nameof(SendConfirmNotification) + " " + sourceName, null, nameof(SendConfirmNotification));
            new ToastContentBuilder()
                .AddText(title)
                .AddText(text)
                .AddButton(new ToastButton(confirmText, $"Notification_{sourceName};{uccName}"))
                .AddButton(new ToastButton().SetContent(cancelText).SetDismissActivation())
                .Show();
        }

        /// <summary>
        /// Shows the wrap-up toast with a full progress bar and the remaining time, replacing any
        /// wrap-up toast already shown.
        /// </summary>
        public void SendStartWrapUpNotificationTimer(TimeSpan wrapUpTime)
        {
            _log.Debug(nameof(SendStartWrapUpNotificationTimer), null, nameof(SendStartWrapUpNotificationTimer));
            var data = CreateWrapUpData(wrapUpTime, 1);

            new ToastContentBuilder()
                .AddText(Snapper.Resources.Properties.Resources.Dashboard_WrapupTitle)
                .AddVisualChild(new AdaptiveProgressBar
                {
                    Value = new BindableProgressBarValue(_PROGRESS_VALUE),
                    ValueStringOverride = new BindableString(_PROGRESS_VALUE_STRING),
                    Status = Snapper.Resources.Properties.Resources.State_WrapUp
                })
                .AddButton(new ToastButton(Snapper.Resources.Properties.Resources.Dashboard_WrapupExtendV8, "Wrapup_Increase"))
                .AddButton(new ToastButton(Snapper.Resources.Properties.Resources.Dashboard_WrapupFinishedV8, "Wrapup_Finish"))
                .Show(toast =>
                {
                    toast.Tag = _WRAP_UP_TAG;
                    toast.Group = _GROUP;
                    toast.Data = data;
                });
        }

        /// <summary>
        /// Moves the wrap-up toast's progress bar to the share of the total that remains. A toast
        /// the user has already dismissed stays dismissed.
        /// </summary>
        public void SendUpdateWrapUpNotificationTimer(TimeSpan wrapUpTime, TimeSpan wrapUpTotal)
        {
            var share = wrapUpTotal > TimeSpan.Zero ? Math.Clamp(wrapUpTime.TotalSeconds / wrapUpTotal.TotalSeconds, 0, 1) : 0;
            var result = ToastNotificationManagerCompat.CreateToastNotifier().Update(CreateWrapUpData(wrapUpTime, share), _WRAP_UP_TAG, _GROUP);
            if (result != NotificationUpdateResult.Succeeded)
            {
                _log.Debug(nameof(SendUpdateWrapUpNotificationTimer) + " - " + result, null, nameof(SendUpdateWrapUpNotificationTimer));
            }
        }

        private static NotificationData CreateWrapUpData(TimeSpan wrapUpTime, double share)
        {
            var remaining = wrapUpTime > TimeSpan.Zero ? wrapUpTime : TimeSpan.Zero;
            var data = new NotificationData
            {
                // Zero means every update is applied, whatever came before.
                SequenceNumber = 0
            };
            data.Values[_PROGRESS_VALUE] = share.ToString(CultureInfo.InvariantCulture);
            data.Values[_PROGRESS_VALUE_STRING] = remaining.ToString(remaining.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss", CultureInfo.InvariantCulture);
            return data;
        }

        /// <summary>
        /// Toasts are activated on a background thread; the feedback goes to view models, so it
        /// is sent on the UI thread.
        /// </summary>
        private void OnToastActivated(ToastNotificationActivatedEventArgsCompat args)
        {
            _log.Debug(nameof(OnToastActivated) + " " + args.Argument, null, nameof(OnToastActivated));
            var message = new ToastNotificationFeedbackMessage(args.Argument);
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                WeakReferenceMessenger.Default.Send(message);
                return;
            }

            dispatcher.Invoke(() => WeakReferenceMessenger.Default.Send(message));
        }
    }
}
