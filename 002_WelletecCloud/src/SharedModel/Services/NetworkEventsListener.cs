/*
 * Tracks whether the machine can reach the network and shows or removes a 'no internet connection'
 * tray notification to match. After Listen subscribes to address-change events, each change runs a
 * check. The check first looks for an up interface, other than loopback or tunnel, with traffic in
 * both directions. It then tries an ICMP ping and, if that fails, an HTTP GET. A lock taken with
 * Monitor.TryEnter keeps checks from overlapping, and a timer with a growing interval repeats the
 * check until a probe succeeds.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Splat;
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.SharedModel.Services;

public class NetworkEventsListener : INetworkEventsListener, IEnableLogger
{
    private readonly ISysTrayNotifications _sysTrayNotifications;
    /// <summary>
    /// Guards Listen and Stop so the handler is subscribed at most once and removed only if it was
    /// added.
    /// </summary>
    private bool _isStarted = false;
    private Timer _aTimer;
    private readonly object _syncNetworkAvailable = new();

    /// <summary>
    /// The first notification state uses only the operating system's availability flag, without any
    /// probing.
    /// </summary>
    public NetworkEventsListener(ClientStatus clientStatus)
    {
        _sysTrayNotifications = clientStatus.SysTrayNotifications;

        // initialize the value
        OnNetworkAvailabilityChanged(NetworkInterface.GetIsNetworkAvailable());
    }

    public void Listen()
    {
        if (_isStarted ) return;

        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;

        _isStarted = true;
    }

    public void Stop()
    {
        if (!_isStarted) return;

        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;

        _isStarted = false;
    }

    /// <summary>
    /// Runs the full check synchronously, which can block the caller for up to 15 seconds. Returns
    /// false at once if another check is in progress.
    /// </summary>
    public bool VerifyNetworkAvailability()
    {
        return NetworkAddressChanged();

    }

    private void OnNetworkAddressChanged(object sender, EventArgs e)
    {
        NetworkAddressChanged();
    }
  
    private bool NetworkAddressChanged()
    {
        bool isConnectedToNetwork = false;
        // If another check holds the lock, returns false immediately without touching the
        // notification or the timer.
        if (!Monitor.TryEnter(_syncNetworkAvailable)) return isConnectedToNetwork;

        bool resultOfNetworkCall = false;
        try
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        IPv4InterfaceStatistics statistics = networkInterface.GetIPv4Statistics();
                        // An interface counts only if it has both received and sent bytes, so an
                        // adapter that is up but has carried no traffic is ignored.
                        if ((statistics.BytesReceived > 0) &&
                            (statistics.BytesSent > 0))
                        {
                            isConnectedToNetwork = true;
                            break;
                        }
                    }
                }
                if (isConnectedToNetwork)
                {
                    // Starts a retry timer at 3 seconds with a TimerInterval as its state, so each
                    // tick can lengthen the period. It is created only while no timer exists.
                    if (_aTimer == null) _aTimer = new Timer(OnTimedEvent, new TimerInterval(), TimerInterval.Min, TimerInterval.Min);

                    // Pings first; on success the notification is cleared at once and HTTP is
                    // skipped, otherwise the HTTP result is used. Wait gives up after 15 seconds.
                    var taskResult = Task.Run(async () => { resultOfNetworkCall = await PingICMP(); if (resultOfNetworkCall) { OnNetworkAvailabilityChanged(true); return; } resultOfNetworkCall = await IsHttpRequestSuccess(); }).Wait(TimeSpan.FromSeconds(15));

                    // If the probes have not finished within 15 seconds, the network is reported
                    // unavailable. The finally block still releases the lock and leaves the timer
                    // running.
                    if (!taskResult)
                    {
                        OnNetworkAvailabilityChanged(false);
                        return false;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Exception occurred while checking Network availability");
        }
        finally
        {
            // A successful probe stops the retry timer; a failure leaves it running so the check
            // repeats.
            if (resultOfNetworkCall)
                if (_aTimer != null)
                {
                    _aTimer.Dispose();
                    _aTimer = null;
                }
            Monitor.Exit(_syncNetworkAvailable);
        }

        // Also reached when no suitable interface was found, which reports false and shows the
        // notification.
        OnNetworkAvailabilityChanged(resultOfNetworkCall);
        return resultOfNetworkCall;
    }

    private async Task<bool> IsHttpRequestSuccess()
    {
        bool status = false;
        using (var httpClient = new HttpClient())
        {
            //Timeout 5s
            int timeout = 5000;
            httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);

            // AppSettings.NetworkCheckUrl overrides the built-in fallback address, and the
            // 5-second client timeout bounds the request.
            string testUri = AppSettings.NetworkCheckUrl ?? "https://www." + "google" + ".com";
            try
            {
                HttpResponseMessage httpGetResult = await httpClient.GetAsync(testUri);
                status = httpGetResult.IsSuccessStatusCode;
                return status;
            }
            catch (Exception)
            {
                status = false;
            }

        }
        return status;
    }

    private async Task<bool> PingICMP()
    {
        bool status = false;
        try
        {
            // Pings the host part of the configured check URL, or a fixed fallback address when
            // none is set. Any exception counts as failure.
            var host = AppSettings.NetworkCheckUrl is { } checkUrl ? new Uri(checkUrl).Host : "8.8.8.8";
            using (Ping ping = new Ping())
            {
                PingReply reply = await ping.SendPingAsync(host);
                status = reply.Status == IPStatus.Success;
                return status;
            }
        }
        catch (Exception)
        {
        }

        return status;
    }

    private void OnNetworkAvailabilityChanged(bool isAvailable)
    {
        if (isAvailable)
        {
            _sysTrayNotifications.Remove(SysTrayToastNotification.NoInternetConnection);
        }
        else
        {
            _sysTrayNotifications.Show(SysTrayToastNotification.NoInternetConnection);
        }
    }

    /// <summary>
    /// Timer callback: lengthens the interval, then re-runs the check. It does nothing once the
    /// timer has been disposed and set to null.
    /// </summary>
    private void OnTimedEvent(object sender)
    {
        if (_aTimer != null)
        {
            (sender as TimerInterval)?.Increase(_aTimer);
            NetworkAddressChanged();
        }
    }

    private class TimerInterval
    {
        private const int One = 1000; //1 seconds
        private const int Max = 15000; //15 seconds
        public const int Min = 3000; //3 seconds
        private int _interval = Min;

        public void Increase(Timer timer)
        {
            // Grows by one second per tick: 3000, 4000 … 15000, then 16000. After that, 16000 >
            // 15000 stops further growth.
            if (_interval > Max) return;

            _interval += One;

            //restart the timer with the new interval
            timer?.Change(_interval, _interval);
        }
    }
}
