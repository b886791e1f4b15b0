using System.Collections.Generic;
using System.Linq;

namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// A named list of values and groups. Items may be added, removed, replaced or changed in
    /// <see cref="ConfigurableItems"/> directly; <see cref="Commit"/> compares the list with the
    /// last committed one, commits the groups inside, and reports what changed.
    /// </summary>
    public class ConfigurableGroup : ConfigurableItem
    {
        private List<ConfigurableItem> _committedItems;

        public ConfigurableGroup(string name, string description)
            : base(name, description)
        {
            ConfigurableItems = new List<ConfigurableItem>();
        }

        public List<ConfigurableItem> ConfigurableItems { get; }

        public override bool CommitPending =>
            _committedItems == null
            || !_committedItems.SequenceEqual(ConfigurableItems)
            || ConfigurableItems.Any(item => item.CommitPending);

        /// <summary>
        /// The value of this name in this group (not in the groups inside), or null.
        /// </summary>
        public ConfigurableValue Value(string name)
        {
            return ConfigurableItems.OfType<ConfigurableValue>().FirstOrDefault(value => value.HasName(name));
        }

        /// <summary>
        /// The group of this name in this group, or null.
        /// </summary>
        public ConfigurableGroup Group(string name)
        {
            return ConfigurableItems.OfType<ConfigurableGroup>().FirstOrDefault(group => group.HasName(name));
        }

        /// <summary>
        /// False when the value is missing or not "true"/"false".
        /// </summary>
        public bool GetBool(string name)
        {
            return bool.TryParse(Value(name)?.Value, out var value) && value;
        }

        public void AddItem(ConfigurableItem item)
        {
            ConfigurableItems.Add(item);
        }

        public void RemoveItem(ConfigurableItem item)
        {
            ConfigurableItems.Remove(item);
        }

        /// <summary>
        /// Commits this group and every group inside it. Each group that changed raises
        /// <see cref="ConfigurableItem.CommitUpdateEvent"/>, inner groups first.
        /// </summary>
        public void Commit()
        {
            CommitChanges();
        }

        /// <summary>
        /// Returns this group and every group inside it to the last committed state.
        /// </summary>
        public void Rollback()
        {
            RejectChanges();
        }

        private bool CommitChanges()
        {
            var committedItems = _committedItems ?? new List<ConfigurableItem>();
            var commitUpdates = new List<CommitUpdate>();
            foreach (var item in ConfigurableItems)
            {
                var changed = item is ConfigurableGroup group ? group.CommitChanges() : item.CommitPending;
                if (!committedItems.Contains(item))
                {
                    // An item put in place of a committed one of the same name changes that item.
                    var replaces = committedItems.Any(committed => !ConfigurableItems.Contains(committed) && committed.HasName(item.Name));
                    commitUpdates.Add(new CommitUpdate(item, replaces ? UpdateType.Modify : UpdateType.Add));
                }
                else if (changed)
                {
                    commitUpdates.Add(new CommitUpdate(item, UpdateType.Modify));
                }
            }

            foreach (var committed in committedItems)
            {
                if (!ConfigurableItems.Contains(committed) && !ConfigurableItems.Any(item => item.HasName(committed.Name)))
                {
                    commitUpdates.Add(new CommitUpdate(committed, UpdateType.Remove));
                }
            }

            _committedItems = new List<ConfigurableItem>(ConfigurableItems);
            foreach (var value in ConfigurableItems.OfType<ConfigurableValue>())
            {
                value.AcceptChanges();
            }

            if (commitUpdates.Count > 0)
            {
                OnCommitUpdate(commitUpdates);
            }

            return commitUpdates.Count > 0;
        }

        internal override void AcceptChanges()
        {
            _committedItems = new List<ConfigurableItem>(ConfigurableItems);
            foreach (var item in ConfigurableItems)
            {
                item.AcceptChanges();
            }
        }

        internal override void RejectChanges()
        {
            // A group never committed goes back to empty.
            ConfigurableItems.Clear();
            if (_committedItems != null)
            {
                ConfigurableItems.AddRange(_committedItems);
            }

            foreach (var item in ConfigurableItems)
            {
                item.RejectChanges();
            }
        }
    }
}
