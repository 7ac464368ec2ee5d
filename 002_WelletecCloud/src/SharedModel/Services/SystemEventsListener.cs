/*
 * Turns operating-system session events into app pauses, resumes and metrics. Events arrive from
 * two sources: the IPlatform system-event stream, handled by OnSystemEvent, and, on Windows, a
 * PowerNotificationHandler that calls DeviceNotifyCallback with power broadcast codes. Sleep
 * pauses the app and closes the running SessionTerminated metric. Wake resumes the app, starts a
 * fresh session identity and opens a new SessionTerminated metric, which the next sleep, logoff or
 * shutdown closes. Listen and Stop toggle _isStarted, which turns repeated calls into no-ops and
 * lets Listen run again after Stop.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;
using System;
using System.Management;
using System.Reactive.Disposables;
using System.Windows.Interop;

namespace Welletec.Cloud.SharedModel.Services
{
    public class SystemEventsListener : ISystemEventsListener, IEnableMetricsEventManager, IEnableLogger
    {
        /// <summary>
        /// Windows power broadcast codes for resume from suspend and for suspend. Any other code
        /// reaching the callback is ignored by its switch.
        /// </summary>
        private const int PBT_APMRESUMESUSPEND = 7;
        private const int PBT_APMSUSPEND = 4;

        private readonly IPlatform _platform;
        private readonly AppDataContext _appDataContext;
        /// <summary>
        /// Starts as an empty disposable, so it never holds null before the first Listen.
        /// </summary>
        private IDisposable _eventListener = Disposable.Empty;
        private bool _isStarted;
        /// <summary>
        /// Created only on Windows in the constructor, so it stays null elsewhere and is always
        /// called through ?.
        /// </summary>
        private PowerNotificationHandler? _powerNotificationHandler;

        public SystemEventsListener(AppDataContext appDataContext, IPlatform platform)
        {
            this._appDataContext = appDataContext;
            this._platform = platform;
            if (PlatformHelper.IsRunningOnWindows())
            {
                _powerNotificationHandler = new PowerNotificationHandler(DeviceNotifyCallback);
            }
        }

        public void Listen()
        {
            if (_isStarted)
            {
                return;
            }

            this.Log().Debug("SystemEvents Listen()");
            // The flag is set after subscribing. A second Listen before Stop returns at the guard
            // without subscribing again.
            this._eventListener = _platform.SubscribeSystemEvents().Subscribe(OnSystemEvent);
            this._isStarted = true;
            // register power notification events only on windows
            if (PlatformHelper.IsRunningOnWindows())
            {
                _powerNotificationHandler?.Start();
            }
        }

        public void Stop()
        {
            if (!_isStarted)
            {
                return;
            }

            this.Log().Debug("SystemEvents Stop()");
            this._eventListener.Dispose();
            this._platform.UnsubscribeSystemEvents();
            if (PlatformHelper.IsRunningOnWindows())
            {
                // The virtual filesystem is resolved from the Splat service locator when Stop
                // runs. It and its local backup are stopped only if it reports being initialized.
                var _virutalFileSystem = Locator.Current.GetService<IVirtualFilesystem>();
                if (_virutalFileSystem!.IsInitialized)
                {
                    _virutalFileSystem.Stop();
                    _virutalFileSystem.LocalBackUpStop();
                }

                // disable power notifications
                _powerNotificationHandler?.Stop();
            }
            this._isStarted = false;
        }

        /// <summary>
        /// Declared async void, so no caller can await it. Every failure is caught and logged here
        /// rather than reaching the event stream.
        /// </summary>
        private async void OnSystemEvent(SystemEvent systemEvent)
        {
            try
            {
                if (systemEvent.Equals(SystemEvent.Sleep))
                {
                    this.Log().Debug("System going to Sleep Mode");

                    // The app is paused before the sleep metrics are recorded. The power callback
                    // below records them first and pauses last.
                    await _appDataContext.AppStatus.Pause(true);
                    this.CreateStartEventInfo(MetricsEvent.PCSleep);
                    this.GetStartEventInfo(MetricsEvent.SessionTerminated).EndWithDelayedPublish(new[] { (MetricsEventProperties.REASON, (object)"PC went to sleep") });
                }
                else if (systemEvent.Equals(SystemEvent.Wakeup))
                {
                    this.Log().Debug("System Wokeup");
                    await _appDataContext.AppStatus.Resume(false);
                    this.GetStartEventInfo(MetricsEvent.PCSleep).EndWithDelayedPublish();
                    // Wake starts a new session with a UTC startup time and a fresh AppSessionId,
                    // then runs the optional SystemWokenUp hook before the PCWakeup metric is
                    // logged.
                    ClientInfo.Instance.SessionStartupTime = DateTime.UtcNow;
                    ClientInfo.Instance.AppSessionId = Guid.NewGuid();
                    if (ClientInfo.Instance.SystemWokenUp != null)
                    {
                        ClientInfo.Instance.SystemWokenUp();
                    }

                    this.CreateSingleEventInfo(MetricsEvent.PCWakeup, true);
                    this.CreateStartEventInfo(MetricsEvent.SessionTerminated);
                }
                else if (systemEvent.Equals(SystemEvent.Logoff))
                {
                    this.Log().Debug("System Loggedoff");
                    this.CreateSingleEventInfo(MetricsEvent.PCLogoff, true);
                    this.GetStartEventInfo(MetricsEvent.SessionTerminated).EndWithDelayedPublish(new[] { (MetricsEventProperties.REASON, (object)"PC logged-off") });
                    // Logoff and shutdown end listening entirely. Stop runs from inside this
                    // subscription's own callback and resets _isStarted, so a later Listen can
                    // subscribe afresh.
                    this.Stop();
                }
                else if (systemEvent.Equals(SystemEvent.Shutdown))
                {
                    this.Log().Debug("System Shutdown");
                    this.CreateSingleEventInfo(MetricsEvent.PCShutdown, true);
                    this.GetStartEventInfo(MetricsEvent.SessionTerminated).EndWithDelayedPublish(new[] { (MetricsEventProperties.REASON, (object)"PC shutdown/restart") });
                    this.Stop();
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Exception occurred while processing System event {systemEvent}");
            }
        }

        /// <summary>
        /// Called by the power notification handler with a power broadcast code in type; context
        /// and setting are not read.
        /// </summary>
        private async void DeviceNotifyCallback(IntPtr context, int type, IntPtr setting)
        {
            try
            {
                switch (type)
                {
                    case PBT_APMRESUMESUSPEND:
                        {
                            this.Log().Debug("System Wokeup");
                            this.GetStartEventInfo(MetricsEvent.PCSleep).EndWithDelayedPublish();
                            ClientInfo.Instance.SessionStartupTime = DateTime.UtcNow;
                            ClientInfo.Instance.AppSessionId = Guid.NewGuid();
                            if (ClientInfo.Instance.SystemWokenUp != null)
                            {
                                ClientInfo.Instance.SystemWokenUp();
                            }
                            this.CreateSingleEventInfo(MetricsEvent.PCWakeup, true);
                            this.CreateStartEventInfo(MetricsEvent.SessionTerminated);
                            // The resume is awaited only after the session and metrics are reset,
                            // which is the reverse of the order in OnSystemEvent.
                            await _appDataContext.AppStatus.Resume(false);
                            break;
                        }
                    case PBT_APMSUSPEND:
                        {
                            this.Log().Debug("System going to Sleep Mode");
                            this.CreateStartEventInfo(MetricsEvent.PCSleep);
                            this.GetStartEventInfo(MetricsEvent.SessionTerminated).EndWithDelayedPublish(new[] { (MetricsEventProperties.REASON, (object)"PC went to sleep") });
                            await _appDataContext.AppStatus.Pause(true);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Exception occurred while processing System event {type}");
            }
        }
    }
}
