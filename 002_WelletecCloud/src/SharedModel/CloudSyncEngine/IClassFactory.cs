using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.SharedModel.CloudSyncEngine
{
    /// <summary>
    /// COM class factory (unknwn.h).
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000001-0000-0000-C000-000000000046")]
    public interface IClassFactory
    {
        void CreateInstance([MarshalAs(UnmanagedType.Interface)] object pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        void LockServer([MarshalAs(UnmanagedType.Bool)] bool serverLock);
    }
}
