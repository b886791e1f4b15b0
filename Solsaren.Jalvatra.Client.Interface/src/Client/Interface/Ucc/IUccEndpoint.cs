/*
 * A call-on-behalf line of the named contact centre, with its addresses and flags.
 */
namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public interface IUccEndpoint
    {
        string UccName { get; }

        string Uri { get; }

        string LineUri { get; }

        string DisplayName { get; }

        bool Enabled { get; }

        bool Active { get; }
    }
}
