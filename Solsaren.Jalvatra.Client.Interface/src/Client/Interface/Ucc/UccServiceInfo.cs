using Solsaren.Jalvatra.Client.Interface.Authentication;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// One hub service of a contact centre: its address, the identity it signs in with and what it
    /// serves.
    /// </summary>
    public class UccServiceInfo
    {
        public UccServiceInfo(string hub, string name, IdentityModel identity, ServiceInfoType serviceInfoType)
        {
            Hub = hub;
            Name = name;
            Identity = identity;
            ServiceInfoType = serviceInfoType;
        }

        public string Hub { get; }

        public string Name { get; }

        public IdentityModel Identity { get; }

        public ServiceInfoType ServiceInfoType { get; }
    }
}
