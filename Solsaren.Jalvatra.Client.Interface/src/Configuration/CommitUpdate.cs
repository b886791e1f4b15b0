namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// One item a commit added, removed or changed.
    /// </summary>
    public class CommitUpdate
    {
        public CommitUpdate(ConfigurableItem configurableItem, UpdateType updateType)
        {
            ConfigurableItem = configurableItem;
            UpdateType = updateType;
        }

        public ConfigurableItem ConfigurableItem { get; }

        public UpdateType UpdateType { get; }
    }
}
