/*
 * Keeps the application's configuration in memory and persists it as an XML file. Initialize must
 * run first: it records the file path, creates a default configuration and the migrator, and hooks
 * commit events. Every other public method throws until a non-empty path is set. LoadConfiguration
 * reads the file, merges it through the migrator and swaps it in, while SaveConfiguration copies
 * the old file to a backup and writes the current one. Commit handlers on the configuration, its
 * modules and the Ucc groups all call SaveConfiguration, so each handled commit rewrites the file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Configuration;
using System.Linq;
using System.Reflection;
using Solsaren.Jalvatra.Configuration.Migrations;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration
{
    public class ConfigurationService : IConfigurationService
    {
        private static readonly Logger _log = new ("ConfigurationService");
        /// <summary>
        /// Static, so saves from all instances in the process run one at a time.
        /// </summary>
        private static readonly object BackupLock = new object();
        private Solsaren.Jalvatra.Configuration.Configuration _configuration;
        private string _fileLocation;
        private ConfigMigrator _configMigrator;

        /// <summary>
        /// Each accessor looks the module up by name on the current configuration, so after
        /// LoadConfiguration they return modules of the loaded one.
        /// </summary>
        public ConfigModule GerneralModule => _configuration.Module("General");
        public ConfigModule UccConfigModule => _configuration.Module("UccModule");
        public ConfigModule ScreenRecordingModule => _configuration.Module("ScreenRecording");
        public ConfigModule PreferedModule => _configuration.Module("Prefered");
        /// <summary>
        /// The configuration in use: the one Initialize returns until LoadConfiguration replaces it
        /// with the one read from file.
        /// </summary>
        public Solsaren.Jalvatra.Configuration.Configuration Configuration => _configuration;
        /// <summary>
        /// Each call replaces the configuration and the migrator, and hooks events before any file
        /// is read.
        /// </summary>
        public Solsaren.Jalvatra.Configuration.Configuration Initialize(string fileLocation, SnapperMigration snapperMigration)
        {
            _log.Debug("Initialize " + fileLocation);
            _fileLocation = fileLocation;
            _configuration = ConfigurationConstructor.CreateConfig();
            _configMigrator = new ConfigMigrator(snapperMigration.Migrations, LogInfoAction, LogErrorAction);
            // A first start loads nothing, so commits on the defaults must save as well.
            RegisterEvents();
            return _configuration;
        }

        /// <summary>
        /// Task.Run(...).Wait() blocks the caller until the read and the merge finish. A failure
        /// reaches the catch wrapped by Wait, is logged and is rethrown. _configuration is replaced
        /// only after a successful merge, so a failure leaves the previous configuration in use.
        /// </summary>
        public void LoadConfiguration()
        {
            _log.Debug(nameof(LoadConfiguration));
            ThrowIfNotInitialized();
            try
            {
                Task.Run(async () =>
                {
                    var configurationFromFile = await (new XmlPersistency()).ReadConfigurationAsync(_fileLocation, string.Empty) as Solsaren.Jalvatra.Configuration.Configuration;
                    _configuration.UpdateConfiguration(configurationFromFile, null, true, true, false, _configMigrator);
                    _configuration = configurationFromFile;
                }).Wait();
            }
            catch (Exception)
            {
                _log.Error(_fileLocation + " is CORRUPT and a default configuration will be recovered.");
                throw;
            } 
            finally
            {
                // Runs on success and on failure, so the handlers sit on whichever configuration
                // is current, including a freshly loaded one.
                RegisterEvents();
            }
        }

        /// <summary>
        /// Blocks until the file is written; errors are logged and never thrown.
        /// </summary>
        public void SaveConfiguration()
        {
            _log.Debug(nameof(SaveConfiguration));
            ThrowIfNotInitialized();
            lock (BackupLock)
            {
                try
                {
                    // Monitor locks are re-entrant, so taking the same lock again on this thread
                    // does not block.
                    lock (BackupLock)
                    {
                        // Overwrites config_backup.xml beside the configuration file. A failure
                        // here, such as no file existing yet, is logged and the save still goes
                        // on.
                        File.Copy(
                            _fileLocation,
                            Path.Combine(Path.GetDirectoryName(_fileLocation),
                                "config_backup.xml"), true);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Exception with creating backup from config.", ex);
                }
                try
                {
                    _log.Info("Start saving " + _fileLocation);

                    var configHelper = new XmlPersistency();
                    Task.Run(async () =>
                    {
                        await configHelper.WriteConfigurationAsync(_configuration, _fileLocation);
                    }).Wait();

                    _log.Info("Completed saving " + _fileLocation);
                }
                catch (UnauthorizedAccessException ex)
                {
                    _log.Warn("Permission denied to file: " + _fileLocation);
                    _log.Error(ex);
                }
                catch (Exception ex)
                {
                    _log.Warn("Exception occured while creating file: " + _fileLocation);
                    _log.Error(ex);
                }
            }
        }

        public bool ConfigDirectoryExists()
        {
            ThrowIfNotInitialized();
            return Directory.Exists(GetConfigDirectory());
        }

        public string GetConfigDirectory()
        {
            ThrowIfNotInitialized();
            return Path.GetDirectoryName(_fileLocation);
        }

        public void CreateConfigDirectory()
        {
            ThrowIfNotInitialized();
            Directory.CreateDirectory(Path.GetDirectoryName(_fileLocation));
        }

        /// <summary>
        /// Every group in the Ucc module saves on commit, and the module itself also tracks added
        /// and removed groups; every other module uses the general handler. Removing before adding
        /// keeps one subscription when the same configuration is registered again.
        /// </summary>
        private void RegisterEvents()
        {
            _configuration.CommitUpdateEvent -= ModuleOnCommitUpdateEvent;
            _configuration.CommitUpdateEvent += ModuleOnCommitUpdateEvent;
            // Ucc groups present now are hooked here; groups added later are hooked by
            // UccListOnCommitUpdateEvent.
            var uccConfigModule = _configuration.Module("UccModule");
            foreach (var ccGroup in uccConfigModule.ConfigurableItems.OfType<ConfigurableGroup>())
            {
                ccGroup.CommitUpdateEvent -= UccOnCommitUpdateEvent;
                ccGroup.CommitUpdateEvent += UccOnCommitUpdateEvent;
            }

            uccConfigModule.CommitUpdateEvent -= UccListOnCommitUpdateEvent;
            uccConfigModule.CommitUpdateEvent += UccListOnCommitUpdateEvent;

            // The Ucc module is skipped, so its own commits reach only UccListOnCommitUpdateEvent.
            foreach (ConfigModule configModule in _configuration.Modules())
            {
                if (!configModule.Equals(uccConfigModule))
                {
                    configModule.CommitUpdateEvent -= ModuleOnCommitUpdateEvent;
                    configModule.CommitUpdateEvent += ModuleOnCommitUpdateEvent;
                }
            }
        }

        /// <summary>
        /// This listens when a new group of ucc platform is added or removed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="eventArgs">Event arguments</param>
        private void UccListOnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            // Saves first, so the file reflects the change even if the loop below throws.
            SaveConfiguration();

            foreach (var commitUpdate in eventArgs.CommitUpdates)
            {
                switch (commitUpdate.UpdateType)
                {
                    case UpdateType.Add:
                    {
                        // A new platform group and each group under its Discovered group get the
                        // save handler, so later commits inside them are persisted.
                        if (commitUpdate.ConfigurableItem is ConfigurableGroup platformGroup)
                        {
                            commitUpdate.ConfigurableItem.CommitUpdateEvent += UccOnCommitUpdateEvent;
                            var discoveredGroup = platformGroup.Group("Discovered");
                            if (discoveredGroup != null)
                            {
                                foreach (ConfigurableGroup discoveredInstanceGroup in discoveredGroup.ConfigurableItems.OfType<ConfigurableGroup>())
                                {
                                    discoveredInstanceGroup.CommitUpdateEvent += UccOnCommitUpdateEvent;
                                }
                            }
                        }
                        break;
                    }
                    case UpdateType.Remove:
                    {
                        // Mirrors the Add case, so removed groups no longer trigger saves.
                        if (commitUpdate.ConfigurableItem is ConfigurableGroup platformGroup)
                        {
                            commitUpdate.ConfigurableItem.CommitUpdateEvent -= UccOnCommitUpdateEvent;
                            var discoveredGroup = platformGroup.Group("Discovered");
                            if (discoveredGroup != null)
                            {
                                foreach (ConfigurableGroup discoveredInstanceGroup in discoveredGroup.ConfigurableItems.OfType<ConfigurableGroup>())
                                {
                                    discoveredInstanceGroup.CommitUpdateEvent -= UccOnCommitUpdateEvent;
                                }
                            }
                        }
                        break;
                    }
                    case UpdateType.Modify:
                        break;
                    default:
                        // An update type other than the three handled throws, after the save above
                        // has already run.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void UccOnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            SaveConfiguration();
        }

        /// <summary>
        /// A committed item that is itself a module gets this handler, removed first so it is held
        /// once. Then the whole configuration is saved.
        /// </summary>
        private void ModuleOnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            foreach (var commitUpdate in eventArgs.CommitUpdates)
            {
                if (commitUpdate.ConfigurableItem is ConfigModule configModule)
                {
                    configModule.CommitUpdateEvent -= ModuleOnCommitUpdateEvent;
                    configModule.CommitUpdateEvent += ModuleOnCommitUpdateEvent;
                }
            }

            SaveConfiguration();
        }

        /// <summary>
        /// Handed to the migrator in Initialize so its messages go to this class's log.
        /// </summary>
        private void LogInfoAction(string obj)
        {
            _log.Info(obj);
        }


        private void LogErrorAction(string obj)
        {
            _log.Error(obj);
        }

        private void ThrowIfNotInitialized()
        {
            // _fileLocation is set only by Initialize, so a null or empty path passed there also
            // counts as not initialized.
            if (string.IsNullOrEmpty(_fileLocation))
            {
                throw new Exception("Initialize is not called");
            }
        }
    }
}
