namespace Solsaren.Jalvatra.Snapper.ActionCenter.Messages
{
    /// <summary>
    /// Asks for a desktop toast: Target names the kind ("DefaultNotification",
    /// "ConfirmNotification", "Wrapup", "DeleteWrapup", "DeleteAll") and Arguments carries its
    /// values in the order ActionCenterService reads them.
    /// </summary>
    public class ToastNotificationActivationMessage
    {
        public ToastNotificationActivationMessage(string target, params object[] arguments)
        {
            Target = target;
            Arguments = arguments;
        }

        #region Properties

        public string Target { get; }

        public object[] Arguments { get; }

        #endregion
    }
}
