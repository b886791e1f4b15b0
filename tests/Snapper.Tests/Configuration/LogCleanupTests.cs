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
    /// The log4net repository is global to the process, so no other test may configure it while
    /// this collection runs.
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
            // Creation times are one day apart, so the dated file is the oldest and .4 the newest.
            foreach (var (name, days) in new[] { ("Snapper.log.20240101", 0), ("Snapper.log.1", 1), ("Snapper.log.2", 2), ("Snapper.log.3", 3), ("Snapper.log.4", 4) })
            {
                File.WriteAllText(folder.File(name), name);
                File.SetCreationTime(folder.File(name), oldest.AddDays(days));
            }

            // A file that does not follow the log name must survive the cleanup.
            File.WriteAllText(folder.File("notes.txt"), "not a log");
            var repository = LogManager.GetAllRepositories().First();
            var appender = new RollingFileAppender
            {
                File = folder.File("Snapper.log"),
                MaxSizeRollBackups = 3,
                StaticLogFileName = true,
                Layout = new PatternLayout("%message%newline")
            };
            // ActivateOptions creates Snapper.log, and that file counts as the newest of the three
            // that are kept.
            appender.ActivateOptions();
            BasicConfigurator.Configure(repository, appender);
            try
            {
                // The cleanup runs in the constructor.
                new LogCleanup();
            }
            finally
            {
                // Resetting in finally releases the appender's file before the temp folder is
                // deleted, even if the constructor throws.
                repository.ResetConfiguration();
            }

            var left = Directory.GetFiles(folder.Path).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal);
            // Ordinal order puts upper-case "Snapper" before "notes". Snapper.log, .4 and .3 are
            // the three newest files and are kept.
            Assert.Equal(new[] { "Snapper.log", "Snapper.log.3", "Snapper.log.4", "notes.txt" }, left);
        }
    }
}
