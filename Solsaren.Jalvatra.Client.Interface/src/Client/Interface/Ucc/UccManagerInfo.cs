using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// What the Core needs to create a contact-centre manager: its name and its hub services.
    /// </summary>
    public class UccManagerInfo
    {
        public UccManagerInfo(string name)
        {
            Name = name;
            Services = new List<UccServiceInfo>();
        }

        public string Name { get; }

        public IList<UccServiceInfo> Services { get; }
    }
}
