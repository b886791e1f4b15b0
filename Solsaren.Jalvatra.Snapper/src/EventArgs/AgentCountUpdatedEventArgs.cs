/*
 * Carries the name of the UCC whose agent count changed.
 */
namespace Solsaren.Jalvatra.Snapper.EventArgs
{
    public class AgentCountUpdatedEventArgs
    {
        public AgentCountUpdatedEventArgs(string uccName)
        {
            UccName = uccName;
        }

        public string UccName { get; set; }
    }
}
