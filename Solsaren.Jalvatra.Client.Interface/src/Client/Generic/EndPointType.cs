namespace Solsaren.Jalvatra.Client.Generic
{
    /// <summary>
    /// The kind of a contact's endpoint; each is dialled its own way.
    /// </summary>
    public enum EndPointType
    {
        SkypeForBusiness,
        Work,
        Mobile,
        Home,
        Pager,
        Preferred
    }
}
