/*
 * Deletes old log files once, when an instance is constructed. It takes the first log4net
 * repository, finds its first appender whose type is exactly RollingFileAppender, and uses that
 * appender's file directory as the folder and its MaxSizeRollBackups as the number of files to
 * keep. Any exception along the way, including a failed delete, is logged and ends the cleanup
 * without leaving the constructor.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Repository;
using Solsaren.Jalvatra.Generic;
using Logger = Solsaren.Jalvatra.Generic.Logger;

namespace Solsaren.Jalvatra.Snapper;

public class LogCleanup : RollingFileAppender
{
    public LogCleanup()
    {
        _log.Debug("ctor");

        try
        {
            var repository = LogManager.GetAllRepositories().FirstOrDefault();
            if (repository == null)
            {
                _log.Warn("Log4Net has not been configured yet.");
                return;
            }
                
            // The match is on the exact type, so subclasses of RollingFileAppender, this class
            // included, are never picked.
            var appender = repository.GetAppenders().Where(x => 
                x.GetType() == typeof(RollingFileAppender)).FirstOrDefault();
            if (appender == null)
            {
                _log.Warn("Can't get RollingFileAppenders");
                return;
            }

            var rfa = (RollingFileAppender) appender;
            var logDirectory = Path.GetDirectoryName(rfa.File);
            
            CheckAndDeleteLogFiles(logDirectory, rfa.MaxSizeRollBackups);
        }
        catch(Exception ex)
        {
            _log.Error(ex);
        }
    }

    private void CheckAndDeleteLogFiles(string logDirectory, int maxLogFiles)
    {
        _log.Debug($@"{nameof(CheckAndDeleteLogFiles)} {logDirectory} {maxLogFiles}");

        if (string.IsNullOrEmpty(logDirectory))
        {
            _log.Warn("logDirectory is missing");
            return;
        }
          
        var logDirectoryInfo = new DirectoryInfo(logDirectory);
        if (!logDirectoryInfo.Exists)
        {
            _log.Warn("logDirectoryInfo doesn't exist");
            return;
        }

        var fileInfo = logDirectoryInfo.GetFiles("*.log*");
        // A limit of zero or below turns cleanup off. A folder already at or under the limit is
        // left alone.
        if(maxLogFiles <= 0 || fileInfo.Length <= maxLogFiles)
        {
            _log.Info("No cleanup needed");
            return;
        }
        
        _log.Info($@"Delete logfiles because the limit is: {maxLogFiles}");
        // Sorting newest first and then skipping the limit leaves only the oldest files. With a
        // limit of 5 and 8 files matching *.log*, the 3 oldest by creation time are deleted.
        var deleteFiles = fileInfo.OrderByDescending(x => x.CreationTime)
            .Skip(maxLogFiles)
            .ToList();

        foreach (var file in deleteFiles)
        {
            _log.Info(file.Name + " deleted");
            file.Delete();
        }
    }

    private static readonly Logger _log = new("App");
}
