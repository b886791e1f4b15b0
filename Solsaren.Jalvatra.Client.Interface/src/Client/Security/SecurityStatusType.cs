namespace Solsaren.Jalvatra.Client.Security
{
    /// <summary>
    /// Why the access-control service is asked: to sign in at start, to sign in again while the
    /// program runs (the session expired or renewing failed), or to sign out when it closes.
    /// </summary>
    public enum SecurityStatusType
    {
        ApplicationStart,
        ApplicationRuntime,
        ApplicationClose
    }
}
