/*
 * Message reporting a remote agent's presence change, with the sender, agent URI and an integer
 * presence state.
 */
namespace Solsaren.Jalvatra.Snapper.Messages;

public class RemotePresenceUpdateMessage
{
    #region Constructors

    public RemotePresenceUpdateMessage(object sender, string agentUri, int presenceState, bool isCustomReasonCode = false)
    {
        Sender = sender;
        AgentUri = agentUri;
        PresenceState = presenceState;
        // The constructor parameter isCustomReasonCode is exposed as IsReasonCode and is false
        // unless the caller sets it.
        IsReasonCode = isCustomReasonCode;
    }

    #endregion

    #region Properties

    public object Sender { get; }

    public string AgentUri { get; }

    public int PresenceState { get; }

    public bool IsReasonCode { get; }
    
    #endregion
}
