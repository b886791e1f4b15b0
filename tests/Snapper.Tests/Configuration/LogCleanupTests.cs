/*
 * Checks that constructing LogCleanup prunes the old files of the log4net rolling file appender in
 * use. StartWithRollingFile attaches an appender to the first log4net repository and constructs
 * LogCleanup while that appender is active. It then resets the repository, so each test leaves
 * log4net unconfigured. Each test works in its own TempFolder, disposed by using.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Solsaren.Jalvatra.Snapper;
using Xunit;

namespace Snapper.Tests.Configuration
{
    /// <summary>
    /// Both tests configure the same process-wide log4net repository, so this collection turns off
    /// parallel runs for every test class that joins it.
    /// </summary>
    [CollectionDefinition(nameof(Log4NetCollection), DisableParallelization = true)]
    public class Log4NetCollection
    {
    }

    /// <summary>
    /// LogCleanup at start, against a log4net set up as log4net.config does: one plain rolling file
    /// appender in its own folder.
    /// </summary>
    [Collection(nameof(Log4NetCollection))]
    public class LogCleanupTests
    {
        [Fact]
        public void KeepsTheNewestLogFilesWithinMaxSizeRollBackups_AndDeletesTheRest()
        {
            using var folder = new TempFolder();
            var oldest = new DateTime(2024, 1, 1);
            // Creation times are one day apart, making the dated file the oldest and Snapper.log.4
            // the newest, whatever their suffixes say.
            foreach (var (name, days) in new[] { ("Snapper.log.20240101", 0), ("Snapper.log.1", 1), ("Snapper.log.2", 2), ("Snapper.log.3", 3), ("Snapper.log.4", 4) })
            {
                File.WriteAllText(folder.File(name), name);
                File.SetCreationTime(folder.File(name), oldest.AddDays(days));
            }

            // A file that is not named like the log, to show cleanup leaves other files in the
            // folder alone.
            File.WriteAllText(folder.File("notes.txt"), "not a log");
            StartWithRollingFile(folder, 3);

            var left = Directory.GetFiles(folder.Path).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal);
            // Only .3 and .4, the two newest by creation time, stay beside the live Snapper.log,
            // so three log files remain in all. The age order comes from creation time, not from
            // the numeric suffix. The expected list is in ordinal order to match the sort.
            Assert.Equal(new[] { "Snapper.log", "Snapper.log.3", "Snapper.log.4", "notes.txt" }, left);
        }

        [Fact]
        public void AnUnlimitedMaxSizeRollBackups_DeletesNoLogFile()
        {
            using var folder = new TempFolder();
            File.WriteAllText(folder.File("Snapper.log.1"), "yesterday");

            // A negative MaxSizeRollBackups means log4net keeps every backup, and cleanup is
            // expected to follow it.
            StartWithRollingFile(folder, -1);

            // Snapper.log appears because ActivateOptions opened the appender's file.
            Assert.Equal(new[] { "Snapper.log", "Snapper.log.1" }, Directory.GetFiles(folder.Path).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        }

        private static void StartWithRollingFile(TempFolder folder, int maxSizeRollBackups)
        {
            // The default repository is the first one returned, and it is the same one LogCleanup
            // is expected to inspect.
            var repository = LogManager.GetAllRepositories().First();
            var appender = new RollingFileAppender
            {
                File = folder.File("Snapper.log"),
                MaxSizeRollBackups = maxSizeRollBackups,
                StaticLogFileName = true,
                Layout = new PatternLayout("%message%newline")
            };
            // The options take effect only after ActivateOptions, which also opens, and so
            // creates, the log file.
            appender.ActivateOptions();
            BasicConfigurator.Configure(repository, appender);
            try
            {
                // The constructor alone does the cleanup, so the instance is not kept.
                new LogCleanup();
            }
            finally
            {
                // Runs in finally so the appender leaves the shared repository even if LogCleanup
                // throws, and the next test starts unconfigured.
                repository.ResetConfiguration();
            }
        }
    }
}
