using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Welletec.Cloud.UI.Models;
using Welletec.CrossSolution;

namespace Welletec.Cloud.Net
{
    /// <summary>
    /// What the client tells about itself: version, platform, identifiers, the request headers it sends to the
    /// service, and the build configuration of the environment it talks to. The address of the network
    /// configuration service is not part of the build: it comes from the <c>AppSettings.NetworkConfigUrl</c> setting.
    /// The client's own settings (<see cref="JsonClientSettings"/>) are loaded when it is built and saved when one changes.
    /// </summary>
    public class ClientInfo
    {
        private static readonly Lazy<ClientInfo> _instance = new Lazy<ClientInfo>(() => new ClientInfo());
        private SncConfig _buildConfig;
        private JsonClientSettings _settings = (JsonClientSettings)JsonSettingsManager.LoadSettings(typeof(JsonClientSettings));

        protected ClientInfo()
        {
            LoadBuildConfig(new AppEnvironment.Production.ClientInfoConfig().GetBuildConfig());
            AppSessionId = Guid.NewGuid();
            SessionStartupTime = DateTime.UtcNow;
        }

        public static ClientInfo Instance => _instance.Value;

        /// <summary>Characters a repository (device) name may hold.</summary>
        public static Regex RepositoryNameRegex { get; } = new Regex("^[A-Za-z0-9 _.-]+$");

        public static string ComputerUserName => Environment.UserName;

        /// <summary>Called by the power listener when the machine resumes.</summary>
        public Action SystemWokenUp;

        public Version Version { get; } = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);
        public string LastVersion { get => _settings.LastVersion; set => Save(() => _settings.LastVersion = value); }
        public Guid AppSessionId { get; set; }
        public string AppGlobalId { get; set; }
        public DateTime SessionStartupTime { get; set; }
        public bool IsAutoStart { get; set; }
        public bool IsCleanupOnlyMode { get; set; }
        public bool IsAPMPublishOnlyMode { get; set; }
        public bool LaunchOnStartup { get => _settings.LaunchOnStartup; set => Save(() => _settings.LaunchOnStartup = value); }
        public bool ShowInDock { get => _settings.ShowInDock; set => Save(() => _settings.ShowInDock = value); }
        public bool ProjectedFileSystemEnabled { get; set; } = true;
        public int BetaFeaturesValue { get => int.TryParse(_settings.BetaFeaturesValue, out var value) ? value : 0; set => Save(() => _settings.BetaFeaturesValue = value.ToString()); }
        public string DataCenterLocation { get; set; }

        public string BackupRepositoryName { get => _settings.BackupRepositoryName ?? Environment.MachineName; set => Save(() => _settings.BackupRepositoryName = value); }
        public string BackupRepositoryDisplayName { get => _settings.BackupRepositoryDisplayName ?? Environment.MachineName; set => Save(() => _settings.BackupRepositoryDisplayName = value); }
        public string LastDisplayName { get; set; }
        public string DeviceType { get; } = "DESKTOP";
        public string DeviceFolderName => _buildConfig.AppName;

        public string OperatingSystem => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" : RuntimeInformation.OSDescription;
        public string OsFamily => RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "MAC" : "WINDOWS";
        public string OsVersion => Environment.OSVersion.Version.ToString();
        public string AlternatePlatform => RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "MACDESKTOP" : "WINDESKTOP";

        public string UserDirectoryPath => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        public string DefaultDownloadsPath => Path.Combine(UserDirectoryPath, "Downloads");
        public string CachePath => Path.Combine(CrossSolutionSettings.AppDataPath, "Cache");

        public string CustomerName => _buildConfig.CustomerName;
        public string ProductName => _buildConfig.ProductName;
        public string ApplicationIdentifier => _buildConfig.ApplicationIdentifier;
        public string SncOpco => _buildConfig.Opco;
        public string LocalSncConfigPrefix => _buildConfig.LocalConfigPath;

        /// <summary>URL of the global network configuration: the configured service address plus the build's path.</summary>
        public string HardcodedSncUrl => CombineUrl(AppSettings.NetworkConfigUrl, _buildConfig.GlobalConfigPath);

        /// <summary>Base URL of the account service before a network configuration names one.</summary>
        public string NabUrl => AppSettings.NetworkConfigUrl;

        public string UserAgent => $"{_buildConfig.AppName.Replace(" ", string.Empty)}/{Version} ({OperatingSystem} {OsVersion})";

        /// <summary>Headers every request to the service carries.</summary>
        public IReadOnlyDictionary<string, string> DefaultRequestHeaders => new Dictionary<string, string>
        {
            { "X-Application-Identifier", ApplicationIdentifier },
            { "X-Client-Identifier", AppGlobalId ?? string.Empty },
            { "X-Client-Platform", AlternatePlatform },
            { "X-WELLETEC-APP-ID", ApplicationIdentifier },
            { "X-WELLETEC-Client-Platform", AlternatePlatform },
            { "X-WELLETEC-Client-Version", Version.ToString() },
            { "User-Agent", UserAgent }
        };

        /// <summary>Headers the embedded web views send.</summary>
        public IReadOnlyDictionary<string, string> DefaultWebRequestHeaders => new Dictionary<string, string>
        {
            { "X-Application-Identifier", ApplicationIdentifier },
            { "X-Client-Platform", AlternatePlatform }
        };

        public void LoadBuildConfig(SncConfig buildConfig)
        {
            _buildConfig = buildConfig;
        }

        /// <summary>
        /// Forgets what the client keeps on disk (settings, databases, caches; the logs stay), so the next start is
        /// that of a fresh client.
        /// </summary>
        public void Reset()
        {
            _settings = new JsonClientSettings();
            var appData = new DirectoryInfo(CrossSolutionSettings.AppDataPath);
            foreach (var entry in appData.Exists ? appData.GetFileSystemInfos() : Array.Empty<FileSystemInfo>())
            {
                if (entry is DirectoryInfo folder && folder.FullName != CrossSolutionSettings.LogPath)
                {
                    folder.Delete(true);
                }
                else if (entry is FileInfo)
                {
                    entry.Delete();
                }
            }
        }

        /// <summary>The default folder for devices in the user's directory, created when missing.</summary>
        public string GetUserAvailableDefaultDevicesPath()
        {
            var path = Path.Combine(UserDirectoryPath, _buildConfig.AppName);
            Directory.CreateDirectory(path);
            return path;
        }

        private void Save(Action change)
        {
            change();
            JsonSettingsManager.SaveSettings(_settings);
        }

        private static string CombineUrl(string baseUrl, string path) =>
            string.IsNullOrEmpty(baseUrl) ? null : baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');

        /// <summary>Build configuration of one environment of the service.</summary>
        public class SncConfig
        {
            public string Environment { get; set; }
            public string AppName { get; set; }
            public string ProductName { get; set; }
            public string CustomerName { get; set; }
            public string ApplicationIdentifier { get; set; }
            public string Opco { get; set; }
            public string GlobalConfigPath { get; set; } = "/network-config/global";
            public string LocalConfigPath { get; set; } = "/network-config/local";
        }
    }
}
