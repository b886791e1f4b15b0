/*
 * A mutable holder for one session's data: its id, which is the lookup key, UCC details from hunt
 * or outbound events, the last voice state change and the call direction.
 */
namespace Solsaren.Jalvatra.Snapper.Service;

using Solsaren.Jalvatra.Client.Generic;

public class ConversationSessionData
{
    public string ConversationId { get; set; }
    public string UccName { get; set; }
    public string AudioSessionCorrelationId { get; set; }
    public string AgentUri { get; set; }

    public ModalityState OldState { get; set; }

    public ModalityState NewState { get; set; }

    public ConversationDirection ConversationDirection { get; set; }
}
