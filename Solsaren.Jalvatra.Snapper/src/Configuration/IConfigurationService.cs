/*
 * Declares the contract for the program's configuration: the loaded Configuration, four of its
 * modules as properties, and calls to initialise it from a file location with a SnapperMigration,
 * check for or create its directory, and load or save it.
 */
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;

namespace Solsaren.Jalvatra.Snapper.Configuration
{
    /// <summary>
    /// The program's configuration file and its modules.
    /// </summary>
    public interface IConfigurationService
    {
        ConfigModule GerneralModule { get; }
        ConfigModule UccConfigModule { get; }
        ConfigModule ScreenRecordingModule { get; }
        ConfigModule PreferedModule { get; }
        Solsaren.Jalvatra.Configuration.Configuration Configuration { get; }

        /// <summary>
        /// Takes the configuration file's location and the migration that brings older modules up
        /// to date, and returns the resulting Configuration.
        /// </summary>
        Solsaren.Jalvatra.Configuration.Configuration Initialize(string fileLocation, SnapperMigration snapperMigration);
        bool ConfigDirectoryExists();
        void CreateConfigDirectory();
        void LoadConfiguration();
        void SaveConfiguration();
    }
}
