using System;
using System.Configuration;
using System.Globalization;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Timings and limits of the program. Each value can be overridden by a key of the same name in
    /// the application configuration (appSettings); otherwise the default applies.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Default of the version thresholds below: installs updated from before it run the
        /// corresponding migration.
        /// </summary>
        private const string BaselineVersion = "1.0.0.0";

        public AppSettings()
        {
            DownloadProgressBuffer = TimeSpan.FromSeconds(ReadDouble(nameof(DownloadProgressBuffer), 5));
            GracePeriodToArchive = ReadInt(nameof(GracePeriodToArchive), 30);
            LargeFileBackUpDuration = ReadDouble(nameof(LargeFileBackUpDuration), 600);
            MaxPreSyncWaitTime = TimeSpan.FromSeconds(ReadDouble(nameof(MaxPreSyncWaitTime), 30));
            MaxSyncIdleTime = TimeSpan.FromSeconds(ReadDouble(nameof(MaxSyncIdleTime), 3600));
            MaxUsersInPlan = ReadInt(nameof(MaxUsersInPlan), 5);
            ParkIdleTime = TimeSpan.FromSeconds(ReadDouble(nameof(ParkIdleTime), 300));
            SyncedStateSpanTime = TimeSpan.FromSeconds(ReadDouble(nameof(SyncedStateSpanTime), 60));
            SyncIdleTime = TimeSpan.FromSeconds(ReadDouble(nameof(SyncIdleTime), 60));
            CpuUsageMeasureDuration = TimeSpan.FromSeconds(ReadDouble(nameof(CpuUsageMeasureDuration), 60));
            CpuUsageHighPercentageThreshold = ReadInt(nameof(CpuUsageHighPercentageThreshold), 80);
            CpuUsageExcessiveDurationThreshold = TimeSpan.FromSeconds(ReadDouble(nameof(CpuUsageExcessiveDurationThreshold), 300));
            UpdateWatchSeconds = ReadDouble(nameof(UpdateWatchSeconds), 3600);
            UpdateFromVerNumberToCompOldVer = ReadDouble(nameof(UpdateFromVerNumberToCompOldVer), 1.0);
            UpdateFromVersionForTokensUpdate = ReadString(nameof(UpdateFromVersionForTokensUpdate), BaselineVersion);
            AtpRefreshTokenCallChangeVersion = ReadString(nameof(AtpRefreshTokenCallChangeVersion), BaselineVersion);
            FileProviderVersion = ReadString(nameof(FileProviderVersion), BaselineVersion);
            SecureStorageVersion = ReadString(nameof(SecureStorageVersion), BaselineVersion);
            DbMigration = ReadString(nameof(DbMigration), BaselineVersion);
            Metrics = new MetricsSettings
            {
                PayloadBatchSize = ReadInt("Metrics." + nameof(MetricsSettings.PayloadBatchSize), 100),
                DelayOnFailedResponce = ReadDouble("Metrics." + nameof(MetricsSettings.DelayOnFailedResponce), 1),
                DelayOnFailedAuthToken = ReadDouble("Metrics." + nameof(MetricsSettings.DelayOnFailedAuthToken), 1),
            };
        }

        /// <summary>
        /// Base URL of the network-config service, from the "NetworkConfigUrl" app setting or the
        /// WELLETEC_NETWORK_CONFIG_URL environment variable; null when neither is set.
        /// </summary>
        public static string NetworkConfigUrl => ReadHostSetting("NetworkConfigUrl", "WELLETEC_NETWORK_CONFIG_URL");

        /// <summary>
        /// Page the network check loads, whose host it also pings, from the "NetworkCheckUrl" app
        /// setting or the WELLETEC_NETWORK_CHECK_URL environment variable; null when neither is set
        /// (the check then uses its own addresses).
        /// </summary>
        public static string NetworkCheckUrl => ReadHostSetting("NetworkCheckUrl", "WELLETEC_NETWORK_CHECK_URL");

        /// <summary>
        /// Window over which download progress samples are buffered.
        /// </summary>
        public TimeSpan DownloadProgressBuffer { get; }

        /// <summary>
        /// Days before the cloud of a contacts-only plan is archived.
        /// </summary>
        public int GracePeriodToArchive { get; }

        /// <summary>
        /// Remaining transfer time, in seconds, from which the large-file message shows.
        /// </summary>
        public double LargeFileBackUpDuration { get; }

        public TimeSpan MaxPreSyncWaitTime { get; }

        public TimeSpan MaxSyncIdleTime { get; }

        public int MaxUsersInPlan { get; }

        public TimeSpan ParkIdleTime { get; }

        public TimeSpan SyncedStateSpanTime { get; }

        public TimeSpan SyncIdleTime { get; }

        public MetricsSettings Metrics { get; }

        /// <summary>
        /// Window over which the CPU usage is averaged.
        /// </summary>
        public TimeSpan CpuUsageMeasureDuration { get; }

        public int CpuUsageHighPercentageThreshold { get; }

        /// <summary>
        /// How long the CPU usage must stay high before it is reported.
        /// </summary>
        public TimeSpan CpuUsageExcessiveDurationThreshold { get; }

        /// <summary>
        /// Seconds between checks while waiting to install an update silently.
        /// </summary>
        public double UpdateWatchSeconds { get; }

        /// <summary>
        /// Major.minor from which an installed version counts as old.
        /// </summary>
        public double UpdateFromVerNumberToCompOldVer { get; }

        /// <summary>
        /// Installs updated from this version or before refresh their NAB tokens.
        /// </summary>
        public string UpdateFromVersionForTokensUpdate { get; }

        public string AtpRefreshTokenCallChangeVersion { get; }

        public string FileProviderVersion { get; }

        /// <summary>
        /// Installs updated from before this version move their tokens to secure storage.
        /// </summary>
        public string SecureStorageVersion { get; }

        /// <summary>
        /// Installs updated from before this version migrate their settings database.
        /// </summary>
        public string DbMigration { get; }

        private static double ReadDouble(string key, double defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        private static string ReadHostSetting(string key, string environmentVariable)
        {
            var value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? Environment.GetEnvironmentVariable(environmentVariable) : value;
        }

        private static string ReadString(string key, string defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private static int ReadInt(string key, int defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// Sending of metrics to the APM server: batch size and waits, in hours, after failures.
        /// </summary>
        public class MetricsSettings
        {
            public int PayloadBatchSize { get; set; }

            public double DelayOnFailedResponce { get; set; }

            public double DelayOnFailedAuthToken { get; set; }
        }
    }
}
