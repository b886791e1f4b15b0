/*
 * Message carrying an optional target object as feedback on a header notification.
 */
namespace Solsaren.Jalvatra.Snapper.Messages;

public class HeaderNotificationFeedbackMessage
{
    public HeaderNotificationFeedbackMessage(object? target)
    {
        Target = target;
    }

    public object? Target { get; set; }
}
