namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The device a supervisor joins a call from.
    /// </summary>
    public enum SupervisorClientType
    {
        Primary,
        Mobile
    }
}
