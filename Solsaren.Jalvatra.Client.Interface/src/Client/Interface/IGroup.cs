namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// A contact group of the client (IContact.CustomGroups).
    /// </summary>
    public interface IGroup
    {
    }
}
