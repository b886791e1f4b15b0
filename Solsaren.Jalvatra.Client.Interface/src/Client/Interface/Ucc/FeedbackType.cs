namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// What the contact centre asks of the agent with its answer to a logon or logoff.
    /// </summary>
    public enum FeedbackType
    {
        Confirm,
        Request,
        Error
    }
}
