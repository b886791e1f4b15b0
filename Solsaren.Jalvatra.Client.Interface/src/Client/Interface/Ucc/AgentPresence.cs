namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The signed-in agent's own presence as sent to a contact centre: the availability number
    /// (3500 available, 6500 busy, 9500 do not disturb, 12500 be right back, 15500 away, 18000
    /// offline), the activity token and the modalities the agent can take.
    /// </summary>
    public class AgentPresence
    {
        public string DisplayName { get; set; }

        public long Presence { get; set; }

        public string ActivityToken { get; set; }

        public bool AudioEnabled { get; set; }

        public bool TextEnabled { get; set; }

        public bool VideoEnabled { get; set; }
    }
}
