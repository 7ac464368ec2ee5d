/*
 * Collects the shared command-line flags, file-name prefixes and two Global-prefixed identifier
 * strings, along with the data folder paths. The static constructor first builds the data, log and
 * dump folders under the local application data folder. On macOS it then replaces all three with
 * folders under ".local/share" in the user profile. The readonly paths are therefore fixed before
 * any member of the class is first read.
 */
using System;
using System.IO;

namespace Welletec.CrossSolution
{
    public static class CrossSolutionSettings
    {
        public const string StagingArgument = "--staging";

        /// <summary>
        /// This field is neither const nor readonly, so it stays false until some code sets it.
        /// </summary>
        public static bool IsStaging;
        public static readonly string AppDataPath;
        public static readonly string LogPath;

        public const string InstallerLogPrefix = "InstallerLog";

        private const string DumpsFolderName = "CrashReporterDumps";

        public const string CrashDumpFileArgument = "--crashDumpFile";
        public static readonly string JaltaDexCrashDumpPath;
        private const string DalradexDataFolderName = "JaltaDex-Data";

        public const string WindowsAppIdentifier = "Global\\{38FD09E7-23EC-4132-8CC0-31C383BC74DC}_Dalradex Cloud";
        public const string APMPublisherIdentifier = "Global\\{38FD09E7-23EC-4132-8CC0-31C383BC74DC}_Dalradex Cloud APM";
        
        static CrossSolutionSettings()
        {
            AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DalradexDataFolderName);
            LogPath = Path.Combine(AppDataPath, "Logs");
            JaltaDexCrashDumpPath = Path.Combine(AppDataPath,DumpsFolderName);
            if(System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX)) {
                AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),".local","share",DalradexDataFolderName);
                // The log and dump paths are built from AppDataPath, so both must be recomputed
                // after it changes, or they would still point at the Windows-style location.
                LogPath = Path.Combine(AppDataPath, "Logs");
                JaltaDexCrashDumpPath = Path.Combine(AppDataPath,DumpsFolderName);
            }
        }
    }
}
