using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// ole32.dll declarations.
    /// </summary>
    public static class CseOle32
    {
        public const uint CLSCTX_LOCAL_SERVER = 0x4;
        public const uint REGCLS_MULTIPLEUSE = 0x1;

        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern HRESULT CoRegisterClassObject(in Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, uint dwClsContext, uint flags, out uint lpdwRegister);

        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern HRESULT CoRevokeClassObject(uint dwRegister);

        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern HRESULT PropVariantClear(IntPtr pvar);
    }
}
