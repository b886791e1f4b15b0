/*
 * Message carrying a client state transition, with both the previous and the new State.
 */
using Solsaren.Jalvatra.Client.Interface;

namespace Solsaren.Jalvatra.Snapper.Messages;

public class ClientStateChangedMessage
{
    public ClientStateChangedMessage(State oldState, State newState)
    {
        OldState = oldState;
        NewState = newState;
    }

    public State OldState { get; }

    public State NewState { get; }
}
