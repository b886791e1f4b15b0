// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): its sign-in, with the Windows
// account of this machine.
using System;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public class SfbAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// The SIP address the user of this machine signs in with: their user name at their domain.
        /// </summary>
        internal SipUri SignInAddress()
        {
            return new SipUri($"sip:{Environment.UserName}@{Environment.UserDomainName}".ToLowerInvariant());
        }
    }
}
