/*
 * Reports a State change as old and new value; IUccManager.StateChanged sends it with the hub
 * connection as sender.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(State oldState, State newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public State OldState { get; }

        public State NewState { get; }
    }
}
