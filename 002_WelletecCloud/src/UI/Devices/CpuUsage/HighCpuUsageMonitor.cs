/*
 * Turns a stream of usage samples into high-usage episodes. A sample at or above the percentage
 * threshold opens an episode when none is open: it starts a stopwatch and keeps the sample's start
 * snapshot and a new hash snapshot. The first sample below the threshold closes the episode and
 * averages overall and hashing usage across all of it. An event is sent only when the episode
 * lasted longer than the duration threshold. Samples that do not change the state are ignored.
 */
using System.Diagnostics;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Devices.CpuUsage;

public class HighCpuUsageMonitor : IHighCpuUsageMonitor
{
    private readonly Stopwatch _watch = new();
    private readonly IMetricsEventManager _metricsEventManager;
    private CpuTimeStamp _cpuStartTimeStamp;
    private HashCpuTimeStamp _hashCpuStartTimeStamp;

    public int CpuUsageHighPercentageThreshold;
    public TimeSpan CpuUsageExcessiveDurationThreshold;

    public HighCpuUsageMonitor(IMetricsEventManager metricsEventManager, IFeatureValueProvider featureValueProvider, AppSettings appSettings)
    {
        _metricsEventManager = metricsEventManager;
        CpuUsageHighPercentageThreshold = featureValueProvider.GetFeatureValue(
            "CpuUsageHighPercentageThreshold",
            appSettings.CpuUsageHighPercentageThreshold);
        CpuUsageExcessiveDurationThreshold = featureValueProvider.GetFeatureValue(
            "CpuUsageExcessiveDurationThreshold",
            appSettings.CpuUsageExcessiveDurationThreshold);
    }

    public void Analyze(CpuUsagePercentage cpuUsage)
    {
        // Example with a threshold of 80 and samples of 85, 90 and 60: 85 opens an episode, 90 is
        // ignored, and 60 closes it.
        if (cpuUsage.Usage >= CpuUsageHighPercentageThreshold && !_watch.IsRunning)
        {
            _watch.Reset();
            _watch.Start();
            // Uses the sample's start snapshot rather than the current time, so the first high
            // window is part of the average.
            _cpuStartTimeStamp = cpuUsage.StartCpuTimeStamp;
            // Taken now, so the hashing average starts one window later than the overall average.
            _hashCpuStartTimeStamp = new HashCpuTimeStamp();
        }
        else if (cpuUsage.Usage < CpuUsageHighPercentageThreshold && _watch.IsRunning)
        {
            var endTimeStamp = cpuUsage.EndCpuTimeStamp;
            var avgCpuUsage = endTimeStamp.GetAvgUsage(_cpuStartTimeStamp);

            var hashEndTimeStamp = new HashCpuTimeStamp();
            var avgHashCpuUsage = hashEndTimeStamp.GetAvgUsage(_hashCpuStartTimeStamp);
            _watch.Stop();

            // Elapsed runs from the arrival of the first high sample to the arrival of the first
            // low one, so short spikes send no event.
            if (_watch.Elapsed > this.CpuUsageExcessiveDurationThreshold)
            {
                // Both averages and the duration are rounded to whole numbers, and the duration is
                // given in seconds.
                _metricsEventManager.CreateSingleEventInfo(MetricsEvent.HighCpuUsage, Guid.Empty, false,
                    (MetricsEventProperties.CPU_USAGE, (int)Math.Round(avgCpuUsage)),
                    (MetricsEventProperties.HASH_CPU_USAGE, (int)Math.Round(avgHashCpuUsage)),
                    (MetricsEventProperties.HIGH_CPU_DURATION, (int)Math.Round(_watch.Elapsed.TotalSeconds)));
            }
        }
    }
}
