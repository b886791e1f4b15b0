namespace Solsaren.Jalvatra.Client.Core.Generic
{
    /// <summary>
    /// The keys of IConversation.Modalities. Kept with the contracts rather than in the Core,
    /// because IConversation names it.
    /// </summary>
    public enum ModalityTypes
    {
        Voice,
        Chat
    }
}
