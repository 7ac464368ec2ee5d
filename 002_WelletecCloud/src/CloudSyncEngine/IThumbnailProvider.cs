using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// Shell thumbnail handler (thumbcache.h).
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("e357fccd-a995-4576-b01f-234630154e96")]
    public interface IThumbnailProvider
    {
        [PreserveSig]
        HRESULT GetThumbnail(uint cx, out IntPtr phbmp, out CseShell32.WTS_ALPHATYPE pdwAlpha);
    }
}
