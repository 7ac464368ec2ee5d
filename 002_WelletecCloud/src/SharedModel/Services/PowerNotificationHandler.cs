/*
 * Registers a managed callback for Windows suspend/resume notifications through Powrprof.dll and
 * unregisters it again. The constructor stores the callback in a subscribe-parameters struct.
 * Start passes that struct by ref with the DEVICE_NOTIFY_CALLBACK flag and keeps the returned
 * registration handle. Stop and Dispose unregister that handle and reset it to zero. _isMonitoring
 * stops a second registration, _disposed stops repeated cleanup, and the finalizer runs the same
 * cleanup when Dispose is never called.
 */
using Welletec.Cloud.Abstractions;
using Splat;
using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.SharedModel.Services;

public class PowerNotificationHandler : IEnableLogger, IDisposable
{
    /// <summary>
    /// Signature of the native callback. The instance lives in _recipient, so this object holds the
    /// reference while registered.
    /// </summary>
    public delegate void DeviceNotifyCallbackRoutine(IntPtr context, Int32 type, IntPtr setting);

    public PowerNotificationHandler(DeviceNotifyCallbackRoutine callback)
    {
        _recipient.Callback = callback;
        // A zero context pointer, so the callback receives no context.
        _recipient.Context = new IntPtr();
    }

    ~PowerNotificationHandler()
    {
        Dispose(false);
    }

    public void Start()
    {
        if (!_isMonitoring)
        {
            try
            {
                this.Log().Debug("Registering for power notifications.");
    
                // The native call returns 0 on success. A nonzero result is thrown and then caught
                // just below, so Start never throws and _isMonitoring stays false, which lets a
                // later Start try again.
                var result = PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK, ref _recipient, ref _registrationHandle);
                if (result != 0)
                {
                    throw new Exception("Error registering for power notifications when starting." + Marshal.GetLastWin32Error().ToString());
                }
                _isMonitoring = true;
            }
            catch (Exception e)
            {
                this.Log().Error("Error registering for power notifications.", e);
            }
        }
    }

    public void Stop()
    {
        if (_isMonitoring)
        {
            // The flag is cleared first, so a second Stop does nothing. The handle and recipient
            // are reset so that a later Start registers anew.
            _isMonitoring = false;

            var result = PowerUnregisterSuspendResumeNotification(_registrationHandle);

            _registrationHandle = new IntPtr();
            _recipient = new();

            if (result)
            {
                this.Log().Info($"{Constants.IncludeFromCloudErrorMetricsEvent}Error unregistering for power notifications when stopping.");
                // The handle is already zero here, so Dispose only marks the object disposed and
                // suppresses finalization.
                Dispose();
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // A zero handle means nothing is registered, so the unregister call is made only for a
            // live handle.
            if (_registrationHandle != new IntPtr())
            {
                var result = PowerUnregisterSuspendResumeNotification(_registrationHandle);
                if (result)
                {
                    this.Log().Info($"{Constants.IncludeFromCloudErrorMetricsEvent}Error unregistering for power notifications when disposing.");
                }
                _registrationHandle = new IntPtr();
            }
            _disposed = true;
        }
    }

    #region DllImport external definitions for sleep and resume
    [DllImport("Powrprof.dll", SetLastError = true)]
    static extern UInt32 PowerRegisterSuspendResumeNotification(
       UInt32 flags,
       ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS receipient,
       ref IntPtr registrationHandle);

    [DllImport("Powrprof.dll", SetLastError = true)]
    static extern bool PowerUnregisterSuspendResumeNotification(IntPtr handle);
    #endregion
    const int DEVICE_NOTIFY_CALLBACK = 2;

    /// <summary>
    /// The fields are passed by ref to native code with default sequential layout, so their order
    /// must stay Callback then Context.
    /// </summary>
    struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
    {
        public DeviceNotifyCallbackRoutine Callback;
        public IntPtr Context;
    }

    private bool _isMonitoring;
    /// <summary>
    /// Zero marks "not registered" throughout Start, Stop and Dispose.
    /// </summary>
    private IntPtr _registrationHandle = new IntPtr();
    private bool _disposed = false;
    private DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS _recipient;
}
