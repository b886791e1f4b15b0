using System;
using System.Collections.Generic;
using System.Linq;
using Solsaren.Jalvatra.Configuration.Migrations;

namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// The whole configuration: the group whose items are the modules.
    /// </summary>
    public class Configuration : ConfigurableGroup
    {
        public Configuration()
            : base(nameof(Configuration), null)
        {
        }

        public ConfigModule Module(string name)
        {
            return Modules().FirstOrDefault(module => module.HasName(name));
        }

        public IEnumerable<ConfigModule> Modules()
        {
            return ConfigurableItems.OfType<ConfigModule>();
        }

        /// <summary>
        /// Brings a configuration read from file up to this one, the defaults: its modules are
        /// migrated first, so that the steps see the file as it was written, then what the file
        /// still lacks is taken from the defaults. The result counts as committed.
        /// </summary>
        /// <param name="configuration">The configuration to update.</param>
        /// <param name="version">The version to migrate to; null migrates to the newest step.</param>
        /// <param name="addNewModules">Adds the default modules the configuration lacks.</param>
        /// <param name="addNewItems">Adds to each module the default items it lacks.</param>
        /// <param name="removeObsoleteItems">Removes from each module the values the defaults of that module lack.</param>
        /// <param name="migrator">Migrates each module; null migrates nothing.</param>
        public void UpdateConfiguration(Configuration configuration, Version version, bool addNewModules, bool addNewItems, bool removeObsoleteItems, ConfigMigrator migrator)
        {
            if (migrator != null)
            {
                foreach (var module in configuration.Modules())
                {
                    migrator.Migrate(module, version);
                }
            }

            foreach (var defaultModule in Modules())
            {
                var module = configuration.Module(defaultModule.Name);
                if (module == null)
                {
                    if (addNewModules)
                    {
                        configuration.ConfigurableItems.Add(defaultModule);
                    }

                    continue;
                }

                if (addNewItems)
                {
                    // A key the file already has keeps its value, whatever its letter case.
                    foreach (var defaultItem in defaultModule.ConfigurableItems)
                    {
                        if (!module.ConfigurableItems.Any(item => item.HasName(defaultItem.Name)))
                        {
                            module.ConfigurableItems.Add(defaultItem);
                        }
                    }
                }

                if (removeObsoleteItems)
                {
                    module.ConfigurableItems.RemoveAll(item => item is ConfigurableValue
                        && !defaultModule.ConfigurableItems.Any(defaultItem => defaultItem.HasName(item.Name)));
                }
            }

            configuration.AcceptChanges();
        }
    }
}
