// Stand-in for the ReadFrom.AppSettings extension of the Serilog.Settings.AppSettings package.
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Serilog.Configuration;

namespace Serilog
{
    public static class AppSettingsLoggerConfigurationExtensions
    {
        /// <summary>
        /// Applies the app settings keys that start with "{settingPrefix}:serilog:" (or "serilog:"
        /// without a prefix), read as Serilog key-value settings.
        /// </summary>
        public static LoggerConfiguration AppSettings(this LoggerSettingsConfiguration settingConfiguration, string settingPrefix = null)
        {
            var prefix = settingPrefix == null ? "serilog:" : $"{settingPrefix}:serilog:";
            var settings = ConfigurationManager.AppSettings;
            var pairs = settings.AllKeys
                .Where(key => key != null && key.StartsWith(prefix))
                .Select(key => new KeyValuePair<string, string>("serilog:" + key.Substring(prefix.Length), settings[key]))
                .ToList();
            return settingConfiguration.KeyValuePairs(pairs);
        }
    }
}
