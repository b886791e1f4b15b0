/*
 * Message asking for a header notification with a type, text, optional change action and optional
 * source object.
 */
using Solsaren.Jalvatra.Client.GUI.Components.Enum;

namespace Solsaren.Jalvatra.Snapper.Messages
{
    public class HeaderNotificationMessage
    {
        /// <summary>
        /// Action defaults to the enum's default value and source defaults to null. Unique is not
        /// set here, so it stays false unless a caller assigns it.
        /// </summary>
        public HeaderNotificationMessage(NotificationType type, string text, ChangeActionType action = default, object? source = null)
        {
            Type = type;
            Text = text;
            Action = action;
            NotificationSource = source;
        }

        #region Properties

        public NotificationType Type { get; }

        public string Text { get; }

        public ChangeActionType Action { get; set; }

        public bool Unique { get; set; }

        public object? NotificationSource { get; set; }

        #endregion
    }
}
