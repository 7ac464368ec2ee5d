using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Welletec.Cloud.Metrics
{
    /// <summary>
    /// Serilog file logger sink adaptor
    /// An adapter to create the FileLoggerSinkExtension
    /// </summary>
    public static class FileLoggerSinkExtension
    {
        /// <summary>
        /// Adapter to conform to Serilog conventions.  Serilog uses
        /// extension methods to configure loggers e.g. x => x.FileSink
        /// </summary>
        public static LoggerConfiguration FileSink(this LoggerSinkConfiguration loggerSinkConfiguration,
        Action<LoggerSinkConfiguration> configure)
        {
            // Every event written by the sinks that configure registers passes through a
            // FileLoggerSink wrapped around those sinks.
            return LoggerSinkConfiguration.Wrap(loggerSinkConfiguration, wrappedSink => new FileLoggerSink(wrappedSink), configure);
        }
    }
}
