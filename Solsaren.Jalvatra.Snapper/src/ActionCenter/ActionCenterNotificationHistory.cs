using System;
using Microsoft.Toolkit.Uwp.Notifications;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Snapper.ActionCenter
{
    /// <summary>
    /// The toasts Snapper has left in the Windows Action Center.
    /// </summary>
    public class ActionCenterNotificationHistory
    {
        private static readonly Logger _log = new Logger(nameof(ActionCenterNotificationHistory));

        /// <summary>
        /// Removes every toast of this application from the Action Center, the wrap-up toast
        /// included.
        /// </summary>
        public void Clear()
        {
            _log.Debug(nameof(Clear), null, nameof(Clear));
            try
            {
                ToastNotificationManagerCompat.History.Clear();
            }
            catch (Exception ex)
            {
                _log.Error(nameof(Clear), ex, nameof(Clear));
            }
        }
    }
}
