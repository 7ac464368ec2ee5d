/*
 * Hands Windows updates off to external processes and reads the version stamped inside an
 * installer package. The silent, restart, progress-bar and file-system-restart entry points all go
 * through CallUpdaterService, which launches the updater executable with a switch string followed
 * by the quoted installer path. UpdateManually skips the updater and runs the installer file
 * itself. RetrieveInstallerVersion queries the package's Property table through msi.dll P/Invoke
 * calls, and it falls back to a fixed version when anything fails.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using NLog;
using Welletec.Cloud.UI.Update;


namespace Welletec.Cloud.UI.Platform
{
    public class WindowsInstaller : IPlatformUpdateInstaller
    {
        private static readonly Logger UpdaterLog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Resolved by the shell when started, because CallUpdaterService sets UseShellExecute and
        /// gives no directory.
        /// </summary>
        private readonly string UpdaterAppName = "JaltaDexUpdater.exe";

        /// <summary>
        /// Native Windows Installer entry points; each returns zero on success, and every handle
        /// they produce must be released with MsiCloseHandle.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiOpenDatabase(string szDatabasePath, IntPtr phPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiViewFetch(IntPtr hView, out IntPtr phRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiRecordGetString(IntPtr hRecord, int iField, StringBuilder szValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll")]
        private static extern IntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiRecordSetString(IntPtr hRecord, int iField, string szValue);

        [DllImport("msi.dll")]
        private static extern int MsiCloseHandle(IntPtr hAny);

        public void UpdateSilently(string installerFilePath)
        {
            CallUpdaterService(installerFilePath, "-h");
        }

        public void UpdateSilentlyAndRestart(string installerFilePath)
        {
            CallUpdaterService(installerFilePath, "-h -r");
        }

        public void VFSRestart()
        {
            CallUpdaterService(null, "-vfsr -h -r");
        }

        public void UpdateWithProgressBar(string installerFilePath, bool restartAfterUpdate)
        {
            // Without restart the switch string is empty, so the updater receives only a leading
            // space and the quoted path.
            CallUpdaterService(installerFilePath, restartAfterUpdate ? "-r" : string.Empty);
        }

        public void UpdateManually(string installerFilePath, bool restartAfterUpdate)
        {
            // The property is passed only when no restart is wanted; an empty argument string
            // leaves the installer's default behaviour.
            var arguments = !restartAfterUpdate ? "LAUNCHAFTERINSTALL=0" : string.Empty;
            var process = new Process
            {
                StartInfo =
                {
                    FileName = installerFilePath,
                    Arguments = arguments,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = true
                }
            };

            // The process is started without waiting and without catching failures, unlike
            // CallUpdaterService, which logs them.
            process.Start();
        }

        public Version RetrieveInstallerVersion(string msiPath)
        {
            try
            {
                var productVersion = ReadMsiProperty(msiPath, "ProductVersion");

                // A missing property yields null and an unparsable one fails TryParse; both fall
                // through to the fallback version, just as an exception does.
                if (!string.IsNullOrWhiteSpace(productVersion) && Version.TryParse(productVersion, out var version))
                {
                    return version;
                }
            }
            catch (Exception ex)
            {
                UpdaterLog.Error(ex);
            }

            // Return a high version to trigger an update in case of failure
            return new Version(99, 0, 0, 0);
        }

        /// <summary>
        /// Returns the Value column for one Property row, or null when no row matches, and throws
        /// on any other native error code.
        /// </summary>
        private string ReadMsiProperty(string msiPath, string propertyName)
        {
            IntPtr database = IntPtr.Zero;
            IntPtr view = IntPtr.Zero;
            IntPtr record = IntPtr.Zero;
            IntPtr queryParams = IntPtr.Zero;

            try
            {
                int ret = MsiOpenDatabase(msiPath, IntPtr.Zero, out database);
                if (ret != 0)
                    throw new Exception($"MsiOpenDatabase failed: {ret}");

                // The property name is bound through the ? placeholder from a one-field record
                // rather than spliced into the query text.
                string query = "SELECT `Value` FROM `Property` WHERE `Property`=?";
                ret = MsiDatabaseOpenView(database, query, out view);
                if (ret != 0)
                    throw new Exception($"MsiDatabaseOpenView failed: {ret}");

                queryParams = MsiCreateRecord(1);
                MsiRecordSetString(queryParams, 1, propertyName);

                ret = MsiViewExecute(view, queryParams);
                if (ret != 0)
                    throw new Exception($"MsiViewExecute failed: {ret}");

                // Any nonzero fetch result is treated as no matching row, not as an error.
                ret = MsiViewFetch(view, out record);
                if (ret != 0)
                    return null;  // No record found

                // The buffer holds 512 characters; a longer value makes MsiRecordGetString return
                // nonzero, which throws below.
                int bufLen = 512;
                StringBuilder value = new StringBuilder(bufLen);

                ret = MsiRecordGetString(record, 1, value, ref bufLen);
                if (ret != 0)
                    throw new Exception($"MsiRecordGetString failed: {ret}");

                return value.ToString();
            }
            finally
            {
                // Handles are closed in reverse order of creation; the zero checks skip those
                // never opened when an earlier step threw.
                if (record != IntPtr.Zero) MsiCloseHandle(record);
                if (queryParams != IntPtr.Zero) MsiCloseHandle(queryParams);
                if (view != IntPtr.Zero) MsiCloseHandle(view);
                if (database != IntPtr.Zero) MsiCloseHandle(database);
            }
        }

        /// <summary>
        /// Builds the command line as switches, a space, then the path in quotes. VFSRestart passes
        /// null, which concatenates as empty, giving -vfsr -h -r "". Launch errors are logged and
        /// swallowed, so callers cannot tell whether the updater started.
        /// </summary>
        private void CallUpdaterService(string installerFilePath, string arguments)
        {
            try
            {
                var process = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = true,
                        FileName = UpdaterAppName,
                        Arguments = arguments + " \"" + installerFilePath + "\""
                    }
                };
                UpdaterLog.Info("Start process: " + UpdaterAppName + " with arguments: " + process.StartInfo.Arguments);
                process.Start();
            }
            catch (Exception ex)
            {
                UpdaterLog.Error(ex);
            }
        }

        public bool IsEligibleForUpdate() { return true; }
    }
}
