namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    /// <summary>
    /// A contact taking part in a conversation.
    /// </summary>
    public interface IParticipant
    {
        IContact Contact { get; }
    }
}
