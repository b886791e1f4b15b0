namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// The state of the client and of each contact-centre hub connection. A hub goes from
    /// Uninitialized through EnsureAuthorized and CanRegister (connected, registration may start)
    /// to running; BadCredentials, Forbidden, Exception and TemporarilyNotAvailable tell why it is
    /// not running.
    /// </summary>
    public enum State
    {
        Uninitialized,
        EnsureAuthorized,
        CanRegister,

        /// <summary>
        /// Running. The readers name it after the service they watch: Up (dashboard service), Ready
        /// (attendant service), ActiveReady and Enabled (the client), so these are one value.
        /// </summary>
        Started,
        Up = Started,
        Ready = Started,
        ActiveReady = Started,
        Enabled = Started,

        TemporarilyNotAvailable,
        BadCredentials,
        Forbidden,
        Exception
    }
}
