/*
 * Whether a conversation was received (Inbound) or placed (Outbound).
 */
namespace Solsaren.Jalvatra.Client.Generic
{
    public enum ConversationDirection
    {
        Inbound,
        Outbound
    }
}
