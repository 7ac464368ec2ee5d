using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Metrics;
using Welletec.Cloud.Core;
using Welletec.Cloud.Metrics;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Metrics;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI.Models;
using Welletec.CrossSolution;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The metrics pipeline against the APM intake of the server stand-in: events recorded through the mixins,
    /// reports replayed by the background APM run, a refused token and logged errors.
    /// </summary>
    [Collection("Locator")]
    public class MetricsTests : IClassFixture<CloudServerFixture>, IEnableMetricsEventManager, IEnableLogger
    {
        private readonly CloudServerFixture _server;
        private readonly HttpClient _http = new HttpClient();

        public MetricsTests(CloudServerFixture server)
        {
            _server = server;
        }

        private string IntakeUrl => _server.BaseUrl + "/apm/intake/v2/events";

        [Fact]
        public async Task EventRecordedThroughTheMixinsIsPostedWithItsMetadataAndLeavesTheStore()
        {
            await RegisterRunningProgram(wrongToken: false, new CapturingLogger());
            var marker = Guid.NewGuid().ToString("N");

            this.CreateSingleEventInfo(MetricsEvent.OverrideSettings, (MetricsEventProperties.REASON, marker));

            var lines = await WaitForIntakeLines(marker);
            var index = Array.FindIndex(lines, l => l.Contains(marker));
            Assert.Equal("Override Settings", (string)JObject.Parse(lines[index])["transaction"]["name"]);
            Assert.Equal("metadata", Kind(lines.Take(index).Last(l => Kind(l) != "transaction")));
            await TestSessions.WaitFor(async () => (await Locator.Current.GetService<IMetricsMetadataProvider>().GetAll()).Count == 0);
        }

        [Fact]
        public async Task EventInsideAStartedOneIsPostedAlthoughItFillsNoBatch()
        {
            await RegisterRunningProgram(wrongToken: false, new CapturingLogger());
            this.GetOrCreateStartEventInfo(MetricsEvent.OnBoarding);
            var marker = Guid.NewGuid().ToString("N");

            this.CreateSingleEventInfo(MetricsEvent.OnBoardingEmail, (MetricsEventProperties.REASON, marker));

            await WaitForIntakeLines(marker);
            await TestSessions.WaitFor(async () => (await Locator.Current.GetService<IMetricsMetadataProvider>().GetAll()).Count == 0);
        }

        [Fact]
        public async Task RefusedTokenKeepsTheEventsAndBacksOff()
        {
            var logger = new CapturingLogger();
            await RegisterRunningProgram(wrongToken: true, logger);
            var marker = Guid.NewGuid().ToString("N");

            this.CreateSingleEventInfo(MetricsEvent.OverrideSettings, (MetricsEventProperties.REASON, marker));

            await TestSessions.WaitFor(() => Task.FromResult(logger.Messages.Any(m => m.Contains("Failed to authorize the auth token. Waiting 1 hrs"))));
            var stored = await Locator.Current.GetService<IMetricsMetadataProvider>().GetAll();
            Assert.Contains(stored, r => r.Event.Contains(marker));
            Assert.DoesNotContain(marker, await _http.GetStringAsync(IntakeUrl));
        }

        [Fact]
        public async Task LoggedErrorBecomesCloudErrorEventAndReachesTheMainLogWhileInfoBelowTheSwitchDoesNot()
        {
            await RegisterRunningProgram(wrongToken: false, new CapturingLogger());
            var marker = Guid.NewGuid().ToString("N");
            LogModule.Load();
            var level = LogModule.AppLoggingLevel.MinimumLevel;
            // Debug logging off in the settings.
            LogModule.AppLoggingLevel.MinimumLevel = Serilog.Events.LogEventLevel.Error;
            try
            {
                this.Log().Info("Sync step started " + marker);
                this.Log().Error(new InvalidOperationException("disk gone " + marker), "Sync step failed");

                var lines = await WaitForIntakeLines(marker);
                var error = lines.Single(l => l.Contains(marker));
                Assert.Equal("Cloud Error", (string)JObject.Parse(error)["error"]["name"]);
                Assert.Contains("InvalidOperationException", error);
            }
            finally
            {
                Serilog.Log.CloseAndFlush();
                LogModule.AppLoggingLevel.MinimumLevel = level;
            }

            var log = string.Concat(Directory.GetFiles(CrossSolutionSettings.LogPath, "MainAppLog_*.txt").Select(File.ReadAllText));
            Assert.Contains("disk gone " + marker, log);
            Assert.DoesNotContain("Sync step started " + marker, log);
        }

        [Fact]
        public async Task ApmRunReplaysStartupReportAndDeletesItAfterThePost()
        {
            ResetLocator(new CapturingLogger());
            ClearStores();
            await NetworkConfig.LoadGlobal(_server.BaseUrl + "/network-config/global", null, true, null, CancellationToken.None);
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IPlatform>());
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<ISecureStorageService>());
            ClientInfo.Instance.IsAPMPublishOnlyMode = true;
            try
            {
                var reportHandler = new ReportHandler();
                var sessionId = Guid.NewGuid();
                reportHandler.WriteToReport(new AppStartupReport(Constants.MANUAL, DateTime.UtcNow, true, sessionId, "9.8.7.6"), "StartupReport", "startup");
                var reportFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalradexCloud-Data", "Report", "StartupReport");
                Assert.Single(Directory.GetFiles(reportFolder));

                // Nothing can record the event yet: the report stays for the next replay.
                reportHandler.PublishReport();
                Assert.Single(Directory.GetFiles(reportFolder));

                ContainerExtensions.RegisterLazySingleton<APMPublisher>(Locator.CurrentMutable);
                await Locator.Current.GetService<APMPublisher>().PostMetricsData(reportHandler);

                var lines = (await _http.GetStringAsync(IntakeUrl)).Split('\n', StringSplitOptions.RemoveEmptyEntries);
                var metadata = Array.FindIndex(lines, l => Kind(l) == "metadata" && l.Contains(sessionId.ToString()));
                Assert.Equal("apm", (string)JObject.Parse(lines[metadata])["metadata"]["labels"]["POSTED_BY"]);
                Assert.Equal("App Startup", (string)JObject.Parse(lines[metadata + 1])["transaction"]["name"]);
                Assert.Empty(Directory.GetFiles(reportFolder));
                Assert.Empty(await Locator.Current.GetService<IMetricsMetadataProvider>().GetAll());
            }
            finally
            {
                ClientInfo.Instance.IsAPMPublishOnlyMode = false;
            }
        }

        /// <summary>
        /// The metrics part of the running program's container (Container.Register / RegisterDataContexts), with
        /// the store initialised as AppInitializationState does and the global network configuration loaded from
        /// the stand-in, whose intake URL and token the program keeps in the global settings; no setting names the intake.
        /// </summary>
        private async Task RegisterRunningProgram(bool wrongToken, CapturingLogger logger)
        {
            ResetLocator(logger);
            ClearStores();
            await NetworkConfig.LoadGlobal(_server.BaseUrl + "/network-config/global", null, true, null, CancellationToken.None);
            if (wrongToken)
            {
                var global = (JsonGlobalNCSettings)JsonSettingsManager.LoadSettings(typeof(JsonGlobalNCSettings));
                global.ApmAuthToken = "expired-token";
                JsonSettingsManager.SaveSettings(global);
            }

            var resolver = Locator.CurrentMutable;
            resolver.RegisterConstant(HostDouble.Create<ISecureStorageService>());
            resolver.RegisterLazySingleton(() => ClientInfo.Instance);
            ContainerExtensions.RegisterLazySingleton<AppSettings>(resolver);
            ContainerExtensions.RegisterLazySingleton<UpdateSettings>(resolver);
            ContainerExtensions.RegisterLazySingleton<ISettingsDbConnection, SettingsDbConnection>(resolver);
            ContainerExtensions.RegisterLazySingleton<UserSettings>(resolver);
            ContainerExtensions.RegisterLazySingleton<AppStatus>(resolver);
            ContainerExtensions.RegisterLazySingleton<ClientStatus>(resolver);
            ContainerExtensions.RegisterLazySingleton<AppDataContext>(resolver);
            ContainerExtensions.RegisterLazySingleton<IFeatureValueProvider, OverrideConfigProvider>(resolver);
            ContainerExtensions.RegisterLazySingleton<ApmSettingsFeature>(resolver);
            ContainerExtensions.RegisterLazySingleton<IMetricsMetadataProvider, MetricsMetadataProvider>(resolver);
            ContainerExtensions.RegisterLazySingleton<IMetricsEventPublisher, MetricsEventPublisher>(resolver);
            ContainerExtensions.RegisterLazySingleton<IMetricsEventManager, MetricsEventManager>(resolver);
            Locator.Current.GetService<IMetricsMetadataProvider>().Initialize(CrossSolutionSettings.AppDataPath);
        }

        private static string Kind(string line) => JObject.Parse(line).Properties().First().Name;

        private static void ResetLocator(CapturingLogger logger)
        {
            Locator.SetLocator(new ModernDependencyResolver());
            Locator.CurrentMutable.InitializeSplat();
            Locator.CurrentMutable.RegisterConstant<Splat.ILogger>(logger);
        }

        private static void ClearStores()
        {
            var metrics = Path.Combine(CrossSolutionSettings.AppDataPath, "Metrics");
            if (Directory.Exists(metrics))
                Directory.Delete(metrics, true);
        }

        private async Task<string[]> WaitForIntakeLines(string marker)
        {
            string body = string.Empty;
            await TestSessions.WaitFor(async () => (body = await _http.GetStringAsync(IntakeUrl)).Contains(marker));
            return body.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        public class CapturingLogger : Splat.ILogger
        {
            public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

            public LogLevel Level { get; set; } = LogLevel.Debug;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Write(string message, LogLevel logLevel) => Messages.Enqueue(message);

            public void Write(Exception exception, string message, LogLevel logLevel) => Messages.Enqueue(message);

            public void Write(string message, Type type, LogLevel logLevel) => Messages.Enqueue(message);

            public void Write(Exception exception, string message, Type type, LogLevel logLevel) => Messages.Enqueue(message);
        }
    }
}
