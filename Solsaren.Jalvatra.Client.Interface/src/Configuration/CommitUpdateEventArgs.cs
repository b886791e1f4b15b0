using System.Collections.Generic;

namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// The items one commit of a group changed.
    /// </summary>
    public class CommitUpdateEventArgs : System.EventArgs
    {
        public CommitUpdateEventArgs(IEnumerable<CommitUpdate> commitUpdates)
        {
            CommitUpdates = commitUpdates;
        }

        public IEnumerable<CommitUpdate> CommitUpdates { get; }
    }
}
