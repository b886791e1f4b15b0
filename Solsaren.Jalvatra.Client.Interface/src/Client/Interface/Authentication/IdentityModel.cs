using System;

namespace Solsaren.Jalvatra.Client.Interface.Authentication
{
    /// <summary>
    /// One identity a client adapter or hub connection signs in with: the provider that signs it
    /// in, and the credentials or client id it needs.
    /// </summary>
    public class IdentityModel
    {
        public IdentityModel(Guid id, IAuthenticationProvider authenticationProvider, IdentityType identityType = 0)
        {
            Id = id;
            AuthenticationProvider = authenticationProvider;
            IdentityType = identityType;
        }

        public Guid Id { get; }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public IdentityType IdentityType { get; }

        public string ClientId { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
