namespace Solsaren.Jalvatra.Client.GUI.Models
{
    /// <summary>
    /// The e-mail address of a contact; shown as the address itself.
    /// </summary>
    public class Email
    {
        private readonly string _address;

        public Email(string address)
        {
            _address = address;
        }

        public override string ToString() => _address;
    }
}
