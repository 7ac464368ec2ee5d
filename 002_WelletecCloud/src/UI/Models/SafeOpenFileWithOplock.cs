/*
 * Wraps a Cloud Filter file handle opened with an oplock: the constructor opens it, implicit
 * conversions hand it to native calls as a SafeHCFFILE or a raw HFILE, and Dispose releases it
 * once.
 */
using Welletec.Cloud.CloudSyncEngine;
using static Welletec.Cloud.CloudSyncEngine.CseApi;

namespace Welletec.Cloud.UI.Models;

public class SafeOpenFileWithOplock : IDisposable
{
    public SafeOpenFileWithOplock(string fullPath, CF_OPEN_FILE_FLAGS Flags)
    {
        CfOpenFileWithOplock(fullPath, Flags, out _handle);
    }

    public bool IsInvalid => _handle.IsInvalid;

    public static implicit operator SafeHCFFILE(SafeOpenFileWithOplock instance) => instance._handle;

    /// <summary>
    /// The raw handle value is only usable while this object has not been disposed.
    /// </summary>
    public static implicit operator HFILE(SafeOpenFileWithOplock instance) => (HFILE)instance._handle.DangerousGetHandle();

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing) _handle?.Dispose();
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    private readonly SafeHCFFILE _handle;
    private bool disposedValue;
}
