/*
 * First application state. It selects a build-environment configuration and ensures the app data
 * and cache directories exist. It then starts the system and network listeners, update checks,
 * launch-at-logon, metrics and cleanup scheduling before returning InitializationDone. The CPU
 * monitor starts in the constructor, before Execute runs.
 */
using System.IO;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Devices.CpuUsage;
using Welletec.Cloud.UI.Update;
using Welletec.CrossSolution;

namespace Welletec.Cloud.UI.States;

public sealed class AppInitializationState : StateAbstract<AppStates, AppTriggers, AppDataContext>, IEnableMetricsEventManager
{
    private readonly INetworkEventsListener _networkEventsListener;
    private readonly MetricsEventService _metricsEventService;
    private readonly IFeatureValueProvider _featureValueProvider;
    private readonly ClientInfo _clientInfo;
    private readonly IPlatform _platform;
    private readonly UpdateManager _updateManager;
    private readonly IMetricsMetadataProvider _metricsMetadataProvider;
    private readonly ISystemEventsListener _systemEventsListener;
    private readonly UpdateStatesManager _updateStatesManager;

    public AppInitializationState(IPlatform platform,
        IFeatureValueProvider featureValueProvider,
        ClientInfo clientInfo,
        INetworkEventsListener networkEventsListener,
        MetricsEventService metricsEventService,
        UpdateManager updateManager,
        IMetricsMetadataProvider metricsMetadataProvider,
        ICpuUsageMonitor cpuMonitor,
        ISystemEventsListener systemEventsListener,
        UpdateStatesManager updateStatesManager
        ) : base(AppStates.Initialization)
    {
        _platform = platform;
        _featureValueProvider = featureValueProvider;
        _clientInfo = clientInfo;
        _networkEventsListener = networkEventsListener;
        _metricsEventService = metricsEventService;
        _updateManager = updateManager;
        _metricsMetadataProvider = metricsMetadataProvider;
        _systemEventsListener = systemEventsListener;
        _updateStatesManager = updateStatesManager;
        cpuMonitor.StartMonitoring();
    }

    public override async Task<AppTriggers> Execute()
    {
        var env = _featureValueProvider.GetFeatureValue<string>(Constants.BuildEnvironmentKey);
        // A missing feature value falls back to PRODUCTION.
        OverrideBuildEnvironment(env ?? "PRODUCTION");
        if (!Directory.Exists(CrossSolutionSettings.AppDataPath))
        {
            Directory.CreateDirectory(CrossSolutionSettings.AppDataPath);
        }

        if (!Directory.Exists(Context.ClientInfo.CachePath))
        {
            Directory.CreateDirectory(Context.ClientInfo.CachePath);
        }

        ((IEventsListener)_systemEventsListener).Listen();
        ((IEventsListener)_networkEventsListener).Listen();
        _updateManager.StartCheckingForUpdates();
        // The context keeps the launch-at-logon value the platform reports, not the requested one.
        _platform.TryEnableLaunchAtLogon(Context.ClientInfo.LaunchOnStartup, out var launchOnStartup);
        Context.ClientInfo.LaunchOnStartup = launchOnStartup;
        // Runs after the app data directory exists, since metrics metadata is initialized against
        // that path.
        IntitializeMetric();
        _platform.InitializeCleanupScheduler();
        
        // Each error set published by NetworkConfig replaces Context.ConfigLoadError.
        Core.NetworkConfig.LoadErrors.Subscribe(errors =>
        {
             Context.ConfigLoadError = errors;
        });
        
        _updateStatesManager.InitializeUpdateState();
        // Nothing here is awaited for real; the trigger is wrapped in a completed task.
        return await Task.FromResult(AppTriggers.InitializationDone);
    }

    private void IntitializeMetric()
    {
        _metricsMetadataProvider.Initialize(CrossSolutionSettings.AppDataPath);
        this.DeleteAndCreateStartEventInfo(MetricsEvent.LoginLoadtime);
        this.CreateStartEventInfo(MetricsEvent.SessionTerminated);

        _platform.InitializeAPMPublishingScheduler();
        _metricsEventService.Init();
    }

    /// <summary>
    /// Comparison is case-insensitive through ToUpper, so "staging" selects the staging config and
    /// sets IsStaging. Any value other than MEDIALABAPI, MEDIALABQA or STAGING keeps the production
    /// config and leaves IsStaging unchanged. The chosen config's build settings are loaded into
    /// the injected ClientInfo.
    /// </summary>
    private void OverrideBuildEnvironment(string environment)
    {
        IClientInfoConfig targetConfig = new Net.AppEnvironment.Production.ClientInfoConfig();
        switch (environment.ToUpper())
        {
            case "MEDIALABAPI":
                targetConfig = new Net.AppEnvironment.MedialabAPI.ClientInfoConfig();
                CrossSolutionSettings.IsStaging = true;
                break;
            case "MEDIALABQA":
                targetConfig = new Net.AppEnvironment.MedialabQA.ClientInfoConfig();
                CrossSolutionSettings.IsStaging = true;
                break;
            case "STAGING":
                targetConfig = new Net.AppEnvironment.Staging.ClientInfoConfig();
                CrossSolutionSettings.IsStaging = true;
                break;
        }

        ClientInfo.SncConfig buildConfig = targetConfig.GetBuildConfig();
        _clientInfo.LoadBuildConfig(buildConfig);
    }
}
