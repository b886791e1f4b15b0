/*
 * Item given to IContextChannel.Submit and passed to its observers; ContentType decides which
 * observers receive it, and all three values are fixed at construction.
 */
namespace Solsaren.Jalvatra.Client.Interface.Conversation.ContextChannel
{
    public class ContextChannelData
    {
        public ContextChannelData(string contextData, string contentType, string applicationId)
        {
            ContextData = contextData;
            ContentType = contentType;
            ApplicationId = applicationId;
        }

        public string ContextData { get; }

        public string ContentType { get; }

        public string ApplicationId { get; }
    }
}
