/*
 * Event data for a session's state change. It holds the old and new state as plain strings rather
 * than SessionState values, and both are set once.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class SessionStateChanged : EventArgs
    {
        public SessionStateChanged(string oldState, string newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public string OldState { get; }

        public string NewState { get; }
    }
}
