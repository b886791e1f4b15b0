namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// A message of the contact centre for the agent. The program may replace Text with its own
    /// translation before it is shown.
    /// </summary>
    public class Message
    {
        public Message(string code, string text, MessageType type)
        {
            Code = code;
            Text = text;
            Type = type;
        }

        public string Code { get; }

        public string Text { get; set; }

        public MessageType Type { get; }
    }
}
