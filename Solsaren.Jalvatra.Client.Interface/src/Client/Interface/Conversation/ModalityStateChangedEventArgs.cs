/*
 * Carries both ends of a modality transition for IModality.StateChanged, e.g. OldState Idle and
 * NewState Notified when a call starts ringing.
 */
using System;
using Solsaren.Jalvatra.Client.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public class ModalityStateChangedEventArgs : EventArgs
    {
        public ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ModalityState OldState { get; }

        public ModalityState NewState { get; }
    }
}
