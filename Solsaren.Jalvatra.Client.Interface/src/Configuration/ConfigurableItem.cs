using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// The common base of configuration values and groups: a named item whose changes stay pending
    /// until the group holding it commits, and which a rollback returns to its committed state.
    /// </summary>
    public abstract class ConfigurableItem
    {
        protected ConfigurableItem(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }

        /// <summary>
        /// True while the item differs from its last committed state, or was never committed.
        /// </summary>
        public abstract bool CommitPending { get; }

        /// <summary>
        /// Raised by a group after a commit that changed it.
        /// </summary>
        public event EventHandler<CommitUpdateEventArgs> CommitUpdateEvent;

        /// <summary>
        /// Makes the current state the committed one.
        /// </summary>
        internal abstract void AcceptChanges();

        /// <summary>
        /// Returns to the committed state.
        /// </summary>
        internal abstract void RejectChanges();

        protected void OnCommitUpdate(IReadOnlyList<CommitUpdate> commitUpdates)
        {
            CommitUpdateEvent?.Invoke(this, new CommitUpdateEventArgs(commitUpdates));
        }

        internal bool HasName(string name)
        {
            return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
