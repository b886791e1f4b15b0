namespace Solsaren.Jalvatra.Snapper.ActionCenter.Messages
{
    /// <summary>
    /// Carries back the argument of the toast or toast button the user clicked, e.g.
    /// "Notification_ConfirmAgentLogout;UCC1" or "Wrapup_Finish".
    /// </summary>
    public class ToastNotificationFeedbackMessage
    {
        public ToastNotificationFeedbackMessage(string argument)
        {
            Argument = argument;
        }

        #region Properties

        public string Argument { get; }

        #endregion
    }
}
