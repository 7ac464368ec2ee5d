/*
 * Reports processor usage for each syncing session. A ReactiveUI subscription to the client's sync
 * state takes a start snapshot when the state enters Syncing. When the state leaves Syncing, it
 * sends the session-wide average with the minimum and maximum of the window samples gathered
 * through UpdateCurrentCpuUsage, and then resets. Because the session average is added to the
 * readings before the minimum and maximum are taken, those two always bound it.
 */
using Welletec.Cloud.UI.Models;
using System.Reactive.Linq;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.Devices.CpuUsage;

public class SyncingCpuUsageMonitor : ISyncingCpuUsageMonitor
{
    private readonly IMetricsEventManager _metricsEventManager;
    private readonly AppDataContext _appDataContext;
    private CpuTimeStamp? _cpuStartTimeStamp;
    /// <summary>
    /// Holds the previous state so that only transitions into and out of Syncing act.
    /// </summary>
    private SyncStates _prevSyncState;

    private readonly List<double> _cpuUsageReadings = new();

    public SyncingCpuUsageMonitor(IMetricsEventManager metricsEventManager, AppDataContext appDataContext)
    {
        this._metricsEventManager = metricsEventManager;
        this._appDataContext = appDataContext;
        // WhenAnyValue also emits the current value, so a session that is already Syncing at
        // construction starts at once.
        this.WhenAnyValue(x => x._appDataContext.ClientStatus.CurrentSyncState)
            .Subscribe(SyncStateChanged);
    }

    public void UpdateCurrentCpuUsage(CpuUsagePercentage cpuUsage)
    {
        // Samples that arrive outside a session are discarded.
        if (_appDataContext.ClientStatus.CurrentSyncState == SyncStates.Syncing)
        {
            this._cpuUsageReadings.Add(cpuUsage.Usage);
        }
    }

    private void SyncStateChanged(SyncStates syncState)
    {
        if (syncState == SyncStates.Syncing && _prevSyncState != SyncStates.Syncing)
        {
            this._cpuStartTimeStamp = new CpuTimeStamp();
        }
        else if (syncState != SyncStates.Syncing && _prevSyncState == SyncStates.Syncing)
        {
            var endTimeStamp = new CpuTimeStamp();
            // Relies on the start snapshot set by the earlier transition into Syncing.
            var avgCpuUsage = endTimeStamp.GetAvgUsage(_cpuStartTimeStamp!);
            this._cpuUsageReadings.Add(avgCpuUsage);
            var maxCpuUsage = this._cpuUsageReadings.MaxOrDefault();
            var minCpuUsage = this._cpuUsageReadings.MinOrDefault();

            // The average is formatted with two decimals, the minimum and maximum with four, and
            // the core count is sent alongside for context.
            this._metricsEventManager.CreateSingleEventInfo(MetricsEvent.SyncingCpuUsage, Guid.Empty, false,
                (MetricsEventProperties.SYNCING_CPU_USAGE, avgCpuUsage.ToString("F2")),
                (MetricsEventProperties.SYNCING_CPU_MIN_USAGE, minCpuUsage.ToString("F4")),
                (MetricsEventProperties.SYNCING_CPU_MAX_USAGE, maxCpuUsage.ToString("F4")),
                (MetricsEventProperties.CPU_CORE_COUNT, Environment.ProcessorCount));
            _cpuStartTimeStamp = null;
            // Clears the readings so the next session starts with no samples.
            this._cpuUsageReadings.Clear();
        }

        _prevSyncState = syncState;
    }
}
