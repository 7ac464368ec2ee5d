using System;

namespace Welletec.Cloud.UI.Update
{
    /// <summary>
    /// Runs a downloaded installer of the program.
    /// </summary>
    public interface IPlatformUpdateInstaller
    {
        bool IsEligibleForUpdate();

        Version RetrieveInstallerVersion(string msiPath);

        void UpdateSilentlyAndRestart(string installerFilePath);

        void UpdateWithProgressBar(string installerFilePath, bool restartAfterUpdate);

        void UpdateManually(string installerFilePath, bool restartAfterUpdate);
    }
}
