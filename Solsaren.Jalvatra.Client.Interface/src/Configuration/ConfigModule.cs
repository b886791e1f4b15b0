using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// A top-level group of the configuration. Its version is the newest migration step it has
    /// been through.
    /// </summary>
    public class ConfigModule : ConfigurableGroup
    {
        public ConfigModule(string name, string description)
            : base(name, description)
        {
        }

        /// <summary>
        /// Null for a module that carries no version, which every migration step is newer than.
        /// </summary>
        public Version Version { get; set; }

        public IEnumerable<ConfigurableGroup> Groups()
        {
            return ConfigurableItems.OfType<ConfigurableGroup>();
        }

        /// <summary>
        /// 0 when the value is missing or not a whole number.
        /// </summary>
        public int GetInt(string name)
        {
            return int.TryParse(Value(name)?.Value, out var value) ? value : 0;
        }
    }
}
