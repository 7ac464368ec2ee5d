/*
 * Sets up NLog and hides it behind a small logging interface. Configure must run first so that
 * messages are routed: Trace through Fatal go to the console, and Info and above go to a dated
 * file in the given directory. NLogger passes each call to one static NLog logger, so all
 * instances share it and follow whatever configuration is current.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Welletec.CrossSolution
{
    public static class NLogConfigurator
    {
        public static void Configure(string logDirectory, string filePrefix)
        {
            if (!Directory.Exists(logDirectory)) Directory.CreateDirectory(logDirectory);

            // The date is read once here, and month and day are not zero-padded, so 1 November and
            // 11 January both give "111" in the file name.
            var currentlyDateString = $"{filePrefix}_{DateTime.Now:yyyyMd}.txt";
            var filePath = Path.Combine(logDirectory, currentlyDateString);
            // Concurrent writes let several processes append to the same file, retrying up to 10
            // times with 50 ms between attempts.
            var fileTarget = new FileTarget("logfile")
            {
                FileName = filePath, 
                ConcurrentWrites = true, 
                ConcurrentWriteAttempts = 10, 
                ConcurrentWriteAttemptDelay = 50
            };
            // With detection off, the console target writes even when no console is attached.
            var consoleTarget = new ConsoleTarget("logconsole") { DetectConsoleAvailable = false };
            var loggingConfiguration = new LoggingConfiguration();
            loggingConfiguration.AddRule(LogLevel.Trace, LogLevel.Fatal, consoleTarget);
            loggingConfiguration.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget);
            // Assigning the configuration replaces any earlier one and applies it to loggers that
            // already exist.
            LogManager.Configuration = loggingConfiguration;
        }
    }

    public class NLogger : ILogger
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public void Info(string message)
        {
            Log.Info(message);
        }

        public void Error(string message)
        {
            Log.Error(message);
        }

        public void Error(Exception exception)
        {
            Log.Error(exception);
        }
    }

    public interface ILogger
    {
        void Info(string message);
        void Error(string message);
        void Error(Exception exception);
    }
}
