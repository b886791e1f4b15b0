namespace Solsaren.Jalvatra.Generic
{
    /// <summary>
    /// The sign-in state handed between the security service, the tray and the contact centres:
    /// the access token, whether access control is switched on, and whether the user may use the
    /// application.
    /// </summary>
    public class SecurityMessage
    {
        public SecurityMessage(string accessToken, bool featureToggleAccessControl)
        {
            AccessToken = accessToken;
            FeatureToggleAccessControl = featureToggleAccessControl;
        }

        public string AccessToken { get; }

        public bool FeatureToggleAccessControl { get; }

        /// <summary>
        /// Set by the security service once the token has been checked.
        /// </summary>
        public bool UserHasApplicationAccess { get; set; }
    }
}
