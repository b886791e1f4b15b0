// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): a contact taking part in a
// conversation.
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Conversation;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    internal sealed class SfbParticipant : IParticipant
    {
        internal SfbParticipant(IContact contact)
        {
            Contact = contact;
        }

        public IContact Contact { get; }
    }
}
