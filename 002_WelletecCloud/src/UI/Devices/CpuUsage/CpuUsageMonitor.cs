/*
 * Runs a background loop that keeps sampling processor usage over a configurable window and passes
 * each sample to the high-usage monitor and then to the syncing monitor. Each sample is two
 * CpuTimeStamp snapshots taken around a delay, plus the average usage between them. Failures are
 * logged and sent as error metric events, and after the third failure the loop stops.
 * StartMonitoring must be called to begin sampling.
 */
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.Devices.CpuUsage;

public class CpuUsageMonitor(
    IFeatureValueProvider featureValueProvider,
    AppSettings appSettings,
    IHighCpuUsageMonitor highCpuUsageMonitor,
    IMetricsEventManager metricsEventManager,
    ISyncingCpuUsageMonitor syncingCpuUsageMonitor)
    : ICpuUsageMonitor, IEnableLogger
{
    private readonly IHighCpuUsageMonitor _highCpuUsageMonitor = highCpuUsageMonitor;
    private readonly IMetricsEventManager _metricsEventManager = metricsEventManager;
    private readonly ISyncingCpuUsageMonitor _syncingCpuUsageMonitor = syncingCpuUsageMonitor;

    /// <summary>
    /// Evaluated once, when the monitor is built, and it sets the length of every sampling window.
    /// </summary>
    public TimeSpan CpuUsageMeasureDuration = featureValueProvider.GetFeatureValue(
        "CpuUsageMeasureDuration",
        appSettings.CpuUsageMeasureDuration);

    public void StartMonitoring()
    {
        // The caller does not wait for this; the loop runs on its own in the background.
        Task.Factory.StartNew(StartCpuMonitoringAsyncInternal);
    }

    private async void StartCpuMonitoringAsyncInternal()
    {
        var errorCount = 0;
        // The count is never reset, so three failures in total, not three in a row, end
        // monitoring.
        while (errorCount < 3)
        {
            try
            {
                var usage = await MeasureCpuUsageAsync(CpuUsageMeasureDuration);
                _highCpuUsageMonitor.Analyze(usage);
                _syncingCpuUsageMonitor.UpdateCurrentCpuUsage(usage);
            }
            catch (Exception e)
            {
                this.Log().Error(e.ToString());
                _metricsEventManager.CreateSingleEventInfo(MetricsEvent.Error, Guid.Empty, false,
                    (MetricsEventProperties.ERROR, e.ToString()));
                // Waits one second before the next attempt so a failure that keeps recurring does
                // not spin.
                await Task.Delay(1000);
                errorCount++;
            }
        }
    }

    public async Task<CpuUsagePercentage> MeasureCpuUsageAsync(TimeSpan cpuUsageMeasureDuration)
    {
        var startTimeStump = new CpuTimeStamp();
        // The returned usage is the average over exactly this window, as GetAvgUsage computes it
        // from the two snapshots.
        await Task.Delay(cpuUsageMeasureDuration);
        var endTimeStamp = new CpuTimeStamp();

        return new CpuUsagePercentage
        {
            StartCpuTimeStamp = startTimeStump,
            EndCpuTimeStamp = endTimeStamp,
            Usage = endTimeStamp.GetAvgUsage(startTimeStump)
        };
    }
}
