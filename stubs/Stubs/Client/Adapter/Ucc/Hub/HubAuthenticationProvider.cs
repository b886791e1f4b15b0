// Stand-in for the sign-in of a contact-centre (UCC) hub connection: it presents the identity's user name and
// password (kept encrypted in the configuration) to the hub; an identity without them signs in as the Windows
// user, which every hub of the stand-in lets in unless it was opened with an account (ContactCentre.RequireAccount).
using System.Net;
using System.Security.Cryptography;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class HubAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// The credentials the hub is shown: null for the Windows user, else the user name and the
        /// decrypted password. A password that does not decrypt is shown as it is, so it fails at the hub.
        /// </summary>
        internal NetworkCredential Credentials(IdentityModel identity)
        {
            if (string.IsNullOrEmpty(identity?.Username))
            {
                return null;
            }

            var password = identity.Password ?? string.Empty;
            try
            {
                password = password.Length == 0 ? password : Encryption.Decrypt(password);
            }
            catch (CryptographicException)
            {
            }

            return new NetworkCredential(identity.Username, password);
        }
    }
}
