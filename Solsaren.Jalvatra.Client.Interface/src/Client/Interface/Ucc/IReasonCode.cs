namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// A reason code of the contact centre: its name, its code and the availability number the
    /// agent's presence takes with it.
    /// </summary>
    public interface IReasonCode
    {
        string Name { get; }

        int Code { get; }

        long AvailabilityValue { get; }
    }
}
