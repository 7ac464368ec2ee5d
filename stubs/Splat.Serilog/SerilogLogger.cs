// Stand-in for the Splat-to-Serilog logger of the Splat.Serilog package.
using System;
using Serilog.Events;

namespace Splat
{
    /// <summary>
    /// Writes Splat log calls to a Serilog logger, with the calling type as source context.
    /// </summary>
    internal class SerilogLogger : ILogger
    {
        private readonly global::Serilog.ILogger _logger;

        public SerilogLogger(global::Serilog.ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The lowest level the Serilog logger lets through.
        /// </summary>
        public LogLevel Level
        {
            get
            {
                foreach (LogEventLevel level in Enum.GetValues(typeof(LogEventLevel)))
                {
                    if (_logger.IsEnabled(level))
                    {
                        return ToSplat(level);
                    }
                }

                return LogLevel.Fatal;
            }
        }

        public void Write(string message, LogLevel logLevel)
        {
            _logger.Write(ToSerilog(logLevel), message);
        }

        public void Write(Exception exception, string message, LogLevel logLevel)
        {
            _logger.Write(ToSerilog(logLevel), exception, message);
        }

        public void Write(string message, Type type, LogLevel logLevel)
        {
            _logger.ForContext(type).Write(ToSerilog(logLevel), message);
        }

        public void Write(Exception exception, string message, Type type, LogLevel logLevel)
        {
            _logger.ForContext(type).Write(ToSerilog(logLevel), exception, message);
        }

        private static LogEventLevel ToSerilog(LogLevel level)
        {
            return level switch
            {
                LogLevel.Debug => LogEventLevel.Debug,
                LogLevel.Info => LogEventLevel.Information,
                LogLevel.Warn => LogEventLevel.Warning,
                LogLevel.Error => LogEventLevel.Error,
                _ => LogEventLevel.Fatal
            };
        }

        private static LogLevel ToSplat(LogEventLevel level)
        {
            return level switch
            {
                LogEventLevel.Verbose or LogEventLevel.Debug => LogLevel.Debug,
                LogEventLevel.Information => LogLevel.Info,
                LogEventLevel.Warning => LogLevel.Warn,
                LogEventLevel.Error => LogLevel.Error,
                _ => LogLevel.Fatal
            };
        }
    }
}
