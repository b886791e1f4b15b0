/*
 * Message reporting that a sender collapsed or expanded, with the sender and the new flag.
 */
namespace Solsaren.Jalvatra.Snapper.Messages;

public class CollapsedMessage
{
    public CollapsedMessage(object sender, bool isCollapsed)
    {
        Sender = sender;
        IsCollapsed = isCollapsed;
    }

    #region Properties

    public object Sender { get; }

    public bool IsCollapsed { get; }

    #endregion
}
