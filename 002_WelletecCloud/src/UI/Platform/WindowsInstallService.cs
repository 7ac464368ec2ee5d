/*
 * Implements the install service for Windows as a no-op: installing and running external cleanups
 * both report success unconditionally.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Platform
{
    public class WindowsInstallService : IInstallService
    {
        #region Implementation of IInstallService

        public bool Install()
        {
            return true;
        }

        public bool RunExternalCleanups(string devicePath)
        {
            return true;
        }
        #endregion
    }
}
