namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public enum ConversationProperty
    {
        /// <summary>
        /// The call's identifier (a string); the program keys its call sessions by it.
        /// </summary>
        CallIdentifier
    }
}
