using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration
{
    public static class ConfigExtension
    {
        /// <summary>
        /// Commits the group, as <see cref="ConfigurableGroup.Commit"/> does; for callers that
        /// commit through this class.
        /// </summary>
        public static void Commit(this ConfigurableGroup config)
        {
            config.Commit();
        }
    }
}
