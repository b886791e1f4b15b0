/*
 * A conversation's state, carried as NewState by IConversation.StateChanged.
 */
namespace Solsaren.Jalvatra.Client.Generic
{
    public enum ConversationState
    {
        Empty,
        Closed
    }
}
