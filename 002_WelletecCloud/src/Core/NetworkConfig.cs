using System.IO;
using System.Net.Http;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core.Policies;
using Welletec.Cloud.Net;
using Welletec.Cloud.Net.Http.Network;
using Welletec.CrossSolution;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// The network configuration: the hosts and URLs of the service (<see cref="Carriers"/>), the client limits
    /// (<see cref="Config"/>) and the desktop update manifest (<see cref="Update"/>). The global configuration is
    /// loaded from the configuration service (its URL is the <c>AppSettings.NetworkConfigUrl</c> setting, handed in
    /// as <c>ClientInfo.HardcodedSncUrl</c>); after sign-in the local configuration of the user's data center is
    /// loaded from <see cref="LocalSncUrl"/>. Each answer is cached in a JSON file next to the app data; the metrics
    /// intake of the global one also goes to the global settings (<c>JsonGlobalNCSettings</c>).
    /// </summary>
    public class NetworkConfig : IEnableLogger
    {
        private const string GlobalCacheFile = "NetworkConfig.Global.json";
        private const string LocalCacheFile = "NetworkConfig.Local.json";
        private const string LocalSettingsFile = "NetworkConfig.LocalSettings.json";

        private static readonly Subject<bool> _loadErrors = new Subject<bool>();
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly object _cacheLock = new object();
        private static NetworkConfig _lastGlobal;
        private static NetworkConfig _lastLocal;

        [JsonProperty("carriers")]
        public CarriersConfig Carriers { get; set; } = new CarriersConfig();

        [JsonProperty("config")]
        public ClientConfig Config { get; set; } = new ClientConfig();

        [JsonProperty("update")]
        public ApplicationUpdate Update { get; set; } = new ApplicationUpdate();

        /// <summary>The URL the configuration came from.</summary>
        [JsonProperty("sourceUrl")]
        public string SourceUrl { get; set; }

        /// <summary>True when a load failed and a cached configuration is in use, false after a good load.</summary>
        public static IObservable<bool> LoadErrors => _loadErrors;

        /// <summary>URL of the local (data-center) configuration, set from the location returned at sign-in.</summary>
        public static string LocalSncUrl
        {
            get => ReadLocalSettings()?.LocalSncUrl;
        }

        public static bool HasLocalSettings() => !string.IsNullOrEmpty(LocalSncUrl);

        public static Task<NetworkConfig> LoadGlobal(string sncUrl, string opco, bool alwaysReload,
            IReadOnlyDictionary<string, string> headers, CancellationToken cancellationToken) =>
            Load(sncUrl, opco, alwaysReload, headers, GlobalCacheFile, true, cancellationToken);

        public static Task<NetworkConfig> LoadLocal(string localSncUrl, string opco, bool alwaysReload,
            IReadOnlyDictionary<string, string> headers, CancellationToken cancellationToken) =>
            Load(localSncUrl, opco, alwaysReload, headers, LocalCacheFile, false, cancellationToken);

        /// <summary>The last configuration stored for the given source, or an empty one; marks a load error.</summary>
        public static NetworkConfig LoadCachedConfig(bool isGlobal, string sncUrl, IReadOnlyDictionary<string, string> headers)
        {
            var cached = ReadFile<NetworkConfig>(isGlobal ? GlobalCacheFile : LocalCacheFile);
            _loadErrors.OnNext(true);
            return cached ?? new NetworkConfig { SourceUrl = sncUrl };
        }

        /// <summary>Stores the location of the user's data center; the local configuration is read from there.</summary>
        public static void UpdateLocationUriFromLoginResponse(string locationUri)
        {
            if (string.IsNullOrEmpty(locationUri))
            {
                return;
            }

            var settings = ReadLocalSettings() ?? new LocalSettings();
            settings.LocationUri = locationUri;
            settings.LocalSncUrl = CombineUrl(locationUri, settings.LocalSncConfigPrefix ?? DefaultLocalSncConfigPrefix);
            WriteFile(LocalSettingsFile, settings);
        }

        /// <summary>
        /// Points the local configuration at the data center of <paramref name="locationUri"/>; true when that changed
        /// the local configuration URL (the caller then reloads the configuration).
        /// </summary>
        public static bool TryApplyMultiDCSettings(string locationUri, string localSncConfigPrefix)
        {
            if (string.IsNullOrEmpty(locationUri))
            {
                return false;
            }

            var settings = ReadLocalSettings() ?? new LocalSettings();
            var prefix = string.IsNullOrEmpty(localSncConfigPrefix) ? DefaultLocalSncConfigPrefix : localSncConfigPrefix;
            var newUrl = CombineUrl(locationUri, prefix);
            if (string.Equals(settings.LocalSncUrl, newUrl, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            settings.LocationUri = locationUri;
            settings.LocalSncConfigPrefix = prefix;
            settings.LocalSncUrl = newUrl;
            WriteFile(LocalSettingsFile, settings);
            return true;
        }

        /// <summary>Reads the desktop update manifest named by the configuration again.</summary>
        public async Task ReloadDesktopUpdate(CancellationToken cancellationToken)
        {
            var url = string.IsNullOrEmpty(Carriers.DesktopUpdateUrl)
                ? CombineUrl(SourceUrl, "update")
                : Carriers.DesktopUpdateUrl;
            using var response = await _httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            Update = JsonConvert.DeserializeObject<ApplicationUpdate>(json) ?? Update;
        }

        internal const string DefaultLocalSncConfigPrefix = "/network-config/local";

        private static async Task<NetworkConfig> Load(string url, string opco, bool alwaysReload,
            IReadOnlyDictionary<string, string> headers, string cacheFile, bool isGlobal, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new InvalidOperationException("No network configuration URL is set.");
            }

            lock (_cacheLock)
            {
                var last = isGlobal ? _lastGlobal : _lastLocal;
                if (!alwaysReload && last != null && last.SourceUrl == url)
                {
                    return last;
                }
            }

            var requestUrl = string.IsNullOrEmpty(opco) ? url : $"{url}?opco={Uri.EscapeDataString(opco)}";
            using var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var config = JsonConvert.DeserializeObject<NetworkConfig>(json) ?? throw new InvalidDataException("Empty network configuration.");
            config.SourceUrl = url;
            await config.ReloadDesktopUpdate(cancellationToken).ConfigureAwait(false);
            WriteFile(cacheFile, config);
            if (isGlobal)
            {
                SaveGlobalSettings(config.Carriers);
            }

            lock (_cacheLock)
            {
                if (isGlobal)
                {
                    _lastGlobal = config;
                }
                else
                {
                    _lastLocal = config;
                }
            }

            _loadErrors.OnNext(false);
            return config;
        }

        /// <summary>Keeps the metrics intake of the global configuration in the global settings file, read before a configuration loads.</summary>
        private static void SaveGlobalSettings(CarriersConfig carriers)
        {
            var settings = JsonSettingsManager.LoadSettings(typeof(JsonGlobalNCSettings)) as JsonGlobalNCSettings ?? new JsonGlobalNCSettings();
            settings.ApmUrl = carriers.ApmUrl;
            settings.ApmAuthToken = carriers.ApmAuthToken;
            settings.StagingApmUrl = carriers.StagingApmUrl;
            settings.StagingApmAuthToken = carriers.StagingApmAuthToken;
            settings.ReleaseNotesURL = carriers.WindowsReleaseNotesURL;
            JsonSettingsManager.SaveSettings(settings);
        }

        private static string CombineUrl(string baseUrl, string path) =>
            baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');

        private static LocalSettings ReadLocalSettings() => ReadFile<LocalSettings>(LocalSettingsFile);

        private static T ReadFile<T>(string fileName) where T : class
        {
            var path = Path.Combine(CrossSolutionSettings.AppDataPath, fileName);
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception e)
            {
                LogHost.Default.Error(e, $"Unable to read {path}");
                return null;
            }
        }

        private static void WriteFile(string fileName, object value)
        {
            Directory.CreateDirectory(CrossSolutionSettings.AppDataPath);
            File.WriteAllText(Path.Combine(CrossSolutionSettings.AppDataPath, fileName), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        private class LocalSettings
        {
            public string LocationUri { get; set; }
            public string LocalSncConfigPrefix { get; set; }
            public string LocalSncUrl { get; set; }
        }

        /// <summary>Hosts and URLs of the service.</summary>
        public class CarriersConfig
        {
            public string ServiceUrl { get; set; }
            public string AtpUrl { get; set; }
            public string NabUrl { get; set; }
            public string DesktopUpdateUrl { get; set; }
            public string ApmUrl { get; set; }
            public string ApmAuthToken { get; set; }
            public string StagingApmUrl { get; set; }
            public string StagingApmAuthToken { get; set; }
            public bool DisableMetricsHeartBeats { get; set; }
            public string AuthMode { get; set; }
            public bool SamlEnabled { get; set; }
            public string SamlLoginUrlPath { get; set; }
            public string SamlResponseUrlPath { get; set; }
            public string SsoLoginUrl { get; set; }
            public string SsoRedirectUrl { get; set; }
            public string OAuthLoginUrl { get; set; }
            public string OAuthResponseUrl { get; set; }
            public string OTTLoginUrl { get; set; }
            public string OttRegistrationUrl { get; set; }
            public string OttRegistrationUrlPath { get; set; }
            public string QrLoginUrl { get; set; }
            public string MicrositeLoginUrl { get; set; }
            public string RegisterAccountUrl { get; set; }
            public string CreateAccountUrl { get; set; }
            public string PwaUrl { get; set; }
            public bool IsPwaEnabled { get; set; }
            public string DownloadFilesUrl { get; set; }
            public string BacktrackRecoverURL { get; set; }
            public string BacktrackRestoreURL { get; set; }
            public string TermsAndConditionUrl { get; set; }
            public string PrivacyPolicyUrl { get; set; }
            public string CaliforniaPrivacyURL { get; set; }
            public string HealthPrivacyURL { get; set; }
            public string SupportUrl { get; set; }
            public string FaqUrl { get; set; }
            public string HelpFrequently2 { get; set; }
            public string HelpFrequently3 { get; set; }
            public string HelpHowTo1 { get; set; }
            public string HelpHowTo2 { get; set; }
            public string HelpHowTo3 { get; set; }
            public string HelpHowTo4 { get; set; }
            public string HelpHowTo5 { get; set; }
            public string HelpEmail { get; set; }
            public string LearnMoreUrl { get; set; }
            public string GotoMyDalradexURL { get; set; }
            public string VZCloudWebPageUrl { get; set; }
            public string CustomerCareContactNumber { get; set; }
            public bool ReleaseNotesEnabled { get; set; }
            public string WindowsReleaseNotesURL { get; set; }
            public string MacReleaseNotesURL { get; set; }
            public KeyPinning KeyPinning { get; set; } = new KeyPinning();
        }

        /// <summary>Limits and timings the client applies.</summary>
        public class ClientConfig
        {
            public string DvEndpointPrefix { get; set; } = "dv/";
            public int UpdateCheckPeriodMinutes { get; set; } = 240;
            public long MaxUploadSize { get; set; }
            public long DailyUploadLimit { get; set; }
            public long DailyUploadWarningLimit { get; set; }
            public long DailyUploadLimitAfterMonthlyLimit { get; set; }
            public long DailyUploadWarningLimitAfterMonthlyLimit { get; set; }
            public long MonthlyUploadLimit { get; set; }
            public long MonthlyUploadWarningLimit { get; set; }
            public int FeedBackResetDays { get; set; } = 90;
            public int FileListRefreshTime { get; set; }
        }
    }
}
