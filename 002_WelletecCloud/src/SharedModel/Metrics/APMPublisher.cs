/*
 * Bootstraps a standalone metrics sender. The constructor fills the Splat service locator with
 * lazy singletons for settings, crypto, metrics and database access. It then resolves the metrics
 * pieces and loads the signed-in user's authentication details. After that, PostMetricsData is the
 * entry point, and it sends nothing while the main application is running. The registrations must
 * come before the resolves, so the order of steps in the constructor matters.
 */
using NLog;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Metrics;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using System.Threading.Tasks;

namespace Welletec.Cloud.SharedModel.Metrics
{
    public class APMPublisher
    {
        private readonly IMetricsMetadataProvider _metricsMetadataProvider;
        private readonly IMetricsEventPublisher _metricsEventPublisher;
        private readonly IPlatform _platform;
        private readonly ISecureStorageService _secureStorageProvider;

        public APMPublisher()
        {
            // Each RegisterLazySingleton only records a factory; the instance is built on first
            // resolve and reused, so registering many types here costs nothing until something
            // asks for them.
            Locator.CurrentMutable.RegisterLazySingleton<IMetricsEventManager, MetricsEventManager>();
            Locator.CurrentMutable.RegisterLazySingleton<ClientInfo>(() => ClientInfo.Instance);
            Locator.CurrentMutable.RegisterLazySingleton<AppDataContext>();
            Locator.CurrentMutable.RegisterLazySingleton<UserSettings>();
            Locator.CurrentMutable.RegisterLazySingleton<AppStatus>();
            Locator.CurrentMutable.RegisterLazySingleton<ClientStatus>();
            Locator.CurrentMutable.RegisterLazySingleton<ICryptoProvider, CryptoProvider>();
            Locator.CurrentMutable.RegisterLazySingleton<AppSettings>();
            Locator.CurrentMutable.RegisterLazySingleton<UpdateSettings>();
            Locator.CurrentMutable.RegisterLazySingleton<IMetricsMetadataProvider, MetricsMetadataProvider>();
            Locator.CurrentMutable.RegisterLazySingleton<IMetricsEventPublisher, MetricsEventPublisher>();
            Locator.CurrentMutable.RegisterLazySingleton<ApmSettingsFeature>();
            Locator.CurrentMutable.RegisterLazySingleton<IFeatureValueProvider, OverrideConfigProvider>();
            Locator.CurrentMutable.RegisterLazySingleton<ILoginDbSettings, LoginDbSettings>();
            Locator.CurrentMutable.RegisterLazySingleton<ISettingsDbConnection, SettingsDbConnection>();
            // Resolved through AppDataContext on first request, so AuthenticationDetails is the
            // object held by that context's singleton instance.
            Locator.CurrentMutable.RegisterLazySingleton<AuthenticationDetails>(() => Locator.Current.GetService<AppDataContext>().AuthenticationDetails);
            _metricsMetadataProvider = Locator.Current.GetService<IMetricsMetadataProvider>();
            _metricsEventPublisher = Locator.Current.GetService<IMetricsEventPublisher>();
            // IPlatform and ISecureStorageService are resolved here but not registered by this
            // constructor, so they must already be in the locator before an APMPublisher is
            // created.
            _platform = Locator.Current.GetService<IPlatform>();
            _secureStorageProvider = Locator.Current.GetService<ISecureStorageService>();
            _metricsMetadataProvider.Initialize(CrossSolutionSettings.AppDataPath);
            // The user id comes from JsonLISettings loaded through JsonSettingsManager, and the
            // authentication details for that user are loaded with the secure storage service.
            AuthenticationDetails.Load((JsonSettingsManager.LoadSettings(typeof(JsonLISettings)) as JsonLISettings)
                .UserId, _secureStorageProvider, false);
        }

        public async Task PostMetricsData(IReportHandler reportHandler)
        {
            // Suppress duplicate events while the main app is running
            if (_platform.IsMainAppRunning())
                return;
            reportHandler.PublishReport();

            await _metricsEventPublisher.BulkPublish();
        }
    }
}
