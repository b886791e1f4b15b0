using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsaren.Jalvatra.Configuration.Migrations
{
    /// <summary>
    /// Runs migration steps on a module by its version: going up, every step whose Up is above the
    /// module's version, oldest first; going down, every step whose Up the module has reached,
    /// newest first. A step that fails stops the module where it was, so the next load tries again.
    /// </summary>
    public class ConfigMigrator
    {
        private static readonly Version NoVersion = new(0, 0, 0, 0);
        private readonly List<Migration> _migrations;
        private readonly Action<string> _logInfo;
        private readonly Action<string> _logError;

        public ConfigMigrator(List<Migration> migrations, Action<string> logInfo, Action<string> logError)
        {
            _migrations = migrations;
            _logInfo = logInfo;
            _logError = logError;
        }

        /// <param name="module">The module to migrate.</param>
        /// <param name="version">The version to reach; null means the newest step's Up.</param>
        internal void Migrate(ConfigModule module, Version version)
        {
            if (_migrations.Count == 0)
            {
                return;
            }

            var target = Normalize(version ?? _migrations.Max(migration => Normalize(migration.Up)));
            if (Current(module) < target)
            {
                foreach (var migration in _migrations.OrderBy(migration => Normalize(migration.Up)))
                {
                    var up = Normalize(migration.Up);
                    if (Current(module) < up && up <= target && !Run(module, migration.UpFunc, migration.Up))
                    {
                        return;
                    }
                }
            }
            else
            {
                foreach (var migration in _migrations.OrderByDescending(migration => Normalize(migration.Up)))
                {
                    var up = Normalize(migration.Up);
                    if (up <= Current(module) && up > target && !Run(module, migration.DownFunc, migration.Down))
                    {
                        return;
                    }
                }
            }
        }

        private bool Run(ConfigModule module, Func<ConfigModule, bool> step, Version to)
        {
            var from = module.Version;
            bool done;
            try
            {
                done = step(module);
            }
            catch (Exception ex)
            {
                _logError($"Migration of {module.Name} from {from} to {to} failed: {ex}");
                module.Version = from;
                return false;
            }

            if (!done)
            {
                _logError($"Migration of {module.Name} from {from} to {to} failed");
                module.Version = from;
                return false;
            }

            // The steps stamp the module themselves; the stamp is set here as well for a step that does not.
            module.Version = to;
            _logInfo($"Migrated {module.Name} from {from} to {to}");
            return true;
        }

        private static Version Current(ConfigModule module)
        {
            return module.Version == null ? NoVersion : Normalize(module.Version);
        }

        /// <summary>
        /// Steps are written as 6.6 and as 6.6.0.0; both mean the same version.
        /// </summary>
        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
