/*
 * Carries the participant that IConversation.ParticipantAdded reports; listeners reach the
 * client's contact through its Contact property.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        public ParticipantCollectionChangedEventArgs(IParticipant participant)
        {
            Participant = participant;
        }

        public IParticipant Participant { get; }
    }
}
