using Microsoft.Win32.SafeHandles;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// A handle opened by CfOpenFileWithOplock; closed with CfCloseHandle.
    /// </summary>
    public class SafeHCFFILE : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHCFFILE() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            CseApi.CfCloseHandle(handle);
            return true;
        }
    }
}
