using System.Runtime.InteropServices;

namespace Welletec.CrossCutting
{
    public static class PlatformHelper
    {
        public static bool IsRunningOnWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }
    }
}
