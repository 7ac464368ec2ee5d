/*
 * Configures Serilog as the global logger and routes Splat logging through it. Until Load runs,
 * Log.Logger is Serilog's default silent logger. Load builds a main rolling log file, a debugger
 * output when a debugger is attached, and an optional metrics file switched on from app settings.
 * The main file's level follows the shared AppLoggingLevel switch. The switch is first set from
 * the applog minimum-level app setting and can later be adjusted from user settings by
 * InitializeLoggingLevelFromLastConfiguration.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Metrics;
using Welletec.CrossSolution;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Filters;
using Splat;
using Splat.Serilog;

namespace Welletec.Cloud.SharedModel;

public static class LogModule
{
    /// <summary>
    /// Set during static initialization, so the app setting is read when LogModule is first used.
    /// Changing MinimumLevel later alters the main file output without rebuilding the logger.
    /// </summary>
    public static readonly LoggingLevelSwitch AppLoggingLevel = new LoggingLevelSwitch(MinimumLogLevel());

    /// <summary>
    /// The root minimum is Debug, so Verbose events are dropped before any sink and the switch can
    /// only narrow the main file output. The main file excludes events whose source is
    /// IMetricsEventPublisher, rolls daily, caps each file at 1073741824 bytes (1024 × 1024 × 1024)
    /// and keeps the two newest files.
    /// </summary>
    public static void Load()
    {
        //Default file sink, wrapped by the sink that turns log entries into metrics events
        LoggerConfiguration finalConfiguration = new LoggerConfiguration()
            .MinimumLevel
            .Debug()
            .WriteTo
            .FileSink(sink => sink.Logger(lc => lc
                .Filter.ByExcluding(Matching.FromSource<IMetricsEventPublisher>())
                .WriteTo
                .File(CrossSolutionSettings.LogPath + "/MainAppLog_.txt", LogEventLevel.Debug, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1073741824,
                    rollingInterval: RollingInterval.Day, retainedFileCountLimit: 2)
                .MinimumLevel
                .ControlledBy(AppLoggingLevel), LogEventLevel.Verbose, null));

        //Debug sink
        if (Debugger.IsAttached)
        {
            finalConfiguration.WriteTo.Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");
        }

        //Metrics sink
        //We use Appsettings to control if this shall be activated or not
        var metricsLogEnabled = ConfigurationManager.AppSettings["metricslog:Enable"];
        // Enabled only when the value equals "true" ignoring case. A missing key, or any other
        // value such as "1", leaves the metrics file off.
        if (!string.IsNullOrEmpty(metricsLogEnabled) && metricsLogEnabled.Equals("true", StringComparison.OrdinalIgnoreCase))
        {
            // Takes only events from the IMetricsEventPublisher source, the reverse of the main
            // file's filter. Any further options under the metricslog prefix in app settings are
            // applied to this sub-logger.
            finalConfiguration = finalConfiguration.WriteTo.Logger(lc => lc
                .Filter.ByIncludingOnly(Matching.FromSource<IMetricsEventPublisher>())
                .WriteTo
                .File(CrossSolutionSettings.LogPath + "/Metrics_.txt", LogEventLevel.Information, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} {Message:lj}{NewLine}", fileSizeLimitBytes: 1073741824,
                    rollingInterval: RollingInterval.Day, retainedFileCountLimit: 2)
                .ReadFrom
                .AppSettings("metricslog"),
                LogEventLevel.Verbose);
        }

        Log.Logger = finalConfiguration
            .CreateLogger();

        //This makes that Splat uses Serilog to log
        Locator.CurrentMutable.UseSerilogFullLogger();
    }

    /// <summary>
    /// Falls back to Error when the key is missing or empty, or when Enum.Parse rejects the value.
    /// Parsing ignores case, so "debug" gives Debug.
    /// </summary>
    private static LogEventLevel MinimumLogLevel()
    {
        LogEventLevel defaultLevel = LogEventLevel.Error;
        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["applog:serilog:minimum-level"]))
        {
            try
            {
                string minimumLevelStr = ConfigurationManager.AppSettings["applog:serilog:minimum-level"];
                defaultLevel = (LogEventLevel)Enum.Parse(typeof(LogEventLevel), minimumLevelStr, true);
            }
            catch (Exception)
            {
            }
        }

        return defaultLevel;
    }

    public static void InitializeLoggingLevelFromLastConfiguration(IUserSettings userSettings)
    {
        LogEventLevel loggingLevel = userSettings.EnableDebugLogging ? LogEventLevel.Debug : LogEventLevel.Information;

        //Check that Log level switch in Appsettings is less restrictive than Debug or Info
        if((int)MinimumLogLevel() <= (int)loggingLevel)
        {
            // With no app setting, the minimum is Error (4), which is above both Information (2)
            // and Debug (1), so the switch stays at Error. With the setting at Debug (1) and debug
            // logging off, 1 <= 2 holds and the switch becomes Information.
            AppLoggingLevel.MinimumLevel = loggingLevel;
        }
    }
}
