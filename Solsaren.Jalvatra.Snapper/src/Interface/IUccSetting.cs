using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.Interface
{
    /// <summary>
    /// One entry of the contact-centre settings list, a configured contact centre or one it
    /// discovered, kept in its own configuration group (implemented by UccSettingsItemViewModel and
    /// DiscoveredSettingsItemViewModel).
    /// </summary>
    public interface IUccSetting
    {
        string UccName { get; }

        ConfigurableGroup Config { get; }

        /// <summary>
        /// False when an entry does not validate and nothing was written.
        /// </summary>
        bool Save();

        /// <summary>
        /// Takes back the edits not saved.
        /// </summary>
        void Cancel();
    }
}
