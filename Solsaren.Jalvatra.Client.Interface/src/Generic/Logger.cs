using System;
using System.Runtime.CompilerServices;
using log4net;

namespace Solsaren.Jalvatra.Generic
{
    /// <summary>
    /// Writes to the log4net logger of one class. Each line names the member it comes from: the one given as
    /// <c>caller</c> or <c>instance</c>, else the calling member.
    /// </summary>
    public class Logger
    {
        private readonly ILog _log;
        private readonly bool _isDebugEnabled;

        /// <param name="name">The name of the logger, mostly the class name.</param>
        /// <param name="isDebugEnabled">False keeps this logger's debug lines out of the log.</param>
        public Logger(string name, bool isDebugEnabled = true)
        {
            _log = LogManager.GetLogger(typeof(Logger).Assembly, name);
            _isDebugEnabled = isDebugEnabled;
        }

        public void Debug(string message = null, Exception exception = null, [CallerMemberName] string method = null, string caller = null, string instance = null)
        {
            if (_isDebugEnabled && _log.IsDebugEnabled)
            {
                _log.Debug(Format(message, method, caller, instance), exception);
            }
        }

        public void Info(string message, Exception exception = null, [CallerMemberName] string method = null, string caller = null, string instance = null)
        {
            _log.Info(Format(message, method, caller, instance), exception);
        }

        public void Warn(string message, Exception exception = null, [CallerMemberName] string method = null, string caller = null, string instance = null)
        {
            _log.Warn(Format(message, method, caller, instance), exception);
        }

        public void Error(string message, Exception exception = null, [CallerMemberName] string method = null, string caller = null, string instance = null)
        {
            _log.Error(Format(message, method, caller, instance), exception);
        }

        public void Error(Exception exception, [CallerMemberName] string method = null)
        {
            _log.Error(Format(exception?.Message, method, null, null), exception);
        }

        public void Fatal(string message, Exception exception = null, [CallerMemberName] string method = null)
        {
            _log.Fatal(Format(message, method, null, null), exception);
        }

        private static string Format(string message, string method, string caller, string instance)
        {
            return $"[{caller ?? instance ?? method}] {message}";
        }
    }
}
