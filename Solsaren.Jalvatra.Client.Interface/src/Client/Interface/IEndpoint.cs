namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// One way of reaching a contact, as the client gives it in the contact's Endpoints property.
    /// </summary>
    public interface IEndpoint
    {
    }
}
