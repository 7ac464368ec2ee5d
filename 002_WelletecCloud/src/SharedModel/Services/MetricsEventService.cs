/*
 * Raises metrics events about connectivity and a periodic heartbeat. The constructor watches the
 * high-priority tray notification and reports an availability event when the no-internet state
 * begins or ends. Init must be called separately to start the hourly heartbeat timer, whose
 * handler disposes itself once the app is cancelled and skips beats when heartbeats are disabled
 * or a login is required.
 */
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.SharedModel.Services;

public class MetricsEventService : ReactiveObject, IEnableMetricsEventManager
{
    private readonly AppDataContext _appDataContext;

    private IDisposable _timerObservable;

    public MetricsEventService(AppDataContext appDataContext)
    {
        _appDataContext = appDataContext;

        // WhenAnyValue also emits the current value on subscription, so one event is raised at
        // construction; DistinctUntilChanged then limits events to real transitions, since all
        // other notifications map to the same true value.
        this.WhenAnyValue(x => x._appDataContext.ClientStatus.SysTrayNotifications.HighPriorityNotification,
                          notification => notification != SysTrayToastNotification.NoInternetConnection)
                       .DistinctUntilChanged()
                       .Subscribe(networkAvailable =>
                       {
                           this.CreateSingleEventInfo(MetricsEvent.InternetAvailablityChanged, !networkAvailable,
                           [
                               (MetricsEventProperties.AVAILABLE, networkAvailable)
                           ]);
                       });
    }

    public void Init()
    {
        // The first beat fires one hour after Init, then one every hour.
        _timerObservable = Observable.Timer(TimeSpan.FromHours(1), TimeSpan.FromHours(1))
                                     .Subscribe(PublishHeartBeat);
    }

    private void PublishHeartBeat(long x)
    {
        if (_appDataContext == null)
        {
            return;
        }

        if (_appDataContext.AppCancellationToken.IsCancellationRequested)
        {
            // Disposing the subscription ends the timer, so no later beats run after cancellation.
            _timerObservable.Dispose();
            return;
        }

        // Missing network or carrier configuration counts as heartbeats enabled.
        if (_appDataContext.NetworkConfig?.Carriers?.DisableMetricsHeartBeats ?? false)
        {
            return;
        }

        if (_appDataContext.AuthenticationDetails?.RequiresLogin ?? false)
        {
            return;
        }

        this.CreateSingleEventInfo(MetricsEvent.HeartBeat,
        [
            (MetricsEventProperties.REASON, "Scheduled"),
            (MetricsEventProperties.RESULT_MSG, "My heart is beating...Keeps on repeating"),
            (MetricsEventProperties.ERROR_MSG, "My heart is beating...Keeps on repeating")
        ]);
    }
}
