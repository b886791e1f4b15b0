// Stand-in for a call-on-behalf endpoint of the contact-centre (UCC) hub adapter: a line of a stand-in contact
// centre (ContactCentre) as one agent sees it, active when it is the line the agent calls out on.
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccEndpoint : IUccEndpoint
    {
        internal UccEndpoint(string uccName, string uri, string lineUri, string displayName, bool enabled, bool active)
        {
            UccName = uccName;
            Uri = uri;
            LineUri = lineUri;
            DisplayName = displayName;
            Enabled = enabled;
            Active = active;
        }

        public string UccName { get; }

        public string Uri { get; }

        public string LineUri { get; }

        public string DisplayName { get; }

        public bool Enabled { get; }

        public bool Active { get; internal set; }
    }
}
