/*
 * Packs the application's data folder into a zip archive. DumpLogs drives the whole run. It
 * removes any old zip and empties a fixed staging folder. It then adds an empty Settings folder on
 * Windows, or the user's preferences plist elsewhere, and copies the data folder into staging
 * minus the excluded folders. Finally it zips staging, deletes it and trims the crash dump folder
 * to its five newest files. Any exception ends the run where it occurs and is only logged.
 */
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Welletec.Cloud.Tools
{
    public class JaltaDexDataDumper : IEnableLogger
    {
        private const string JaltaDexDump = "Dalradex Cloud-Dump";
        private const string DesktopJaltaDexZipFileName = "Dalradex Cloud Dump.zip";
        public static readonly string DesktopZipDumpPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), DesktopJaltaDexZipFileName);
        /// <summary>
        /// Staging folder with a fixed name under the temp path, emptied before and deleted after
        /// each zip.
        /// </summary>
        private readonly string _tempDumpPath;
        /// <summary>
        /// These entries are matched by exact full path, and only against the direct child folders
        /// of AppDataPath.
        /// </summary>
        private readonly string[] _excludedDirectoriesFromDump = {
            CrossSolutionSettings.JaltaDexCrashDumpPath,
            Path.Combine(CrossSolutionSettings.AppDataPath, "Installers")
            };

        public JaltaDexDataDumper()
        {
            _tempDumpPath = Path.Combine(Path.GetTempPath(), JaltaDexDump);
        }

        public void DumpLogs(string zipDumpPath)
        {
            try
            {
                // ZipFile.CreateFromDirectory throws if the target file already exists, so an
                // older dump is removed first.
                if (File.Exists(zipDumpPath))
                {
                    File.Delete(zipDumpPath);
                }

                DeleteAadCreateFolder(_tempDumpPath);
                if (PlatformHelper.IsRunningOnWindows())
                {

                    var registrySettingsDumpPath = Path.Combine(_tempDumpPath, "Settings");
                    DeleteAadCreateFolder(registrySettingsDumpPath);
                }
                else
                {
                    // A missing plist makes File.Copy throw, which ends the dump before any zip is
                    // made.
                    File.Copy(GetMacPListPath(), Path.Combine(_tempDumpPath, "jaltadex.plist"));
                }

                CopyFilesRecursively(CrossSolutionSettings.AppDataPath, _tempDumpPath, _excludedDirectoriesFromDump);

                // Zipping comes after all copies. The crash folder is purged only after the zip
                // and cleanup succeed, because any earlier exception skips it.
                ZipFile.CreateFromDirectory(_tempDumpPath, zipDumpPath);
                FolderHelpers.TryDelete(new DirectoryInfo(_tempDumpPath), true);
                PurgeFolder(CrossSolutionSettings.JaltaDexCrashDumpPath);
            }
            catch (Exception exception)
            {
                this.Log().Error(exception);
            }
        }

        private void CopyFilesRecursively(string sourceDirectory, string targetDirectory, string[] excludeDirectories)
        {
            var sourceDir = new DirectoryInfo(sourceDirectory);
            var targetDir = new DirectoryInfo(targetDirectory);
            CopyFilesRecursively(sourceDir, targetDir, excludeDirectories);
        }

        private void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target, string[] excludeDirectories)
        {
            // Exclusions apply only at the top level, since deeper levels recurse with an empty
            // list.
            foreach (var dir in source.GetDirectories().Where(d => !excludeDirectories.Contains(d.FullName)))
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name), new string[0]);
            foreach (var file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name));
        }

        /// <summary>
        /// The folder is deleted, then created, so it exists afterwards; CreateDirectory does
        /// nothing if the folder is still there.
        /// </summary>
        private void DeleteAadCreateFolder(string folderPath)
        {
            FolderHelpers.TryDelete(new DirectoryInfo(folderPath), true);
            Directory.CreateDirectory(folderPath);
        }

        private void PurgeFolder(string folderPath)
        {
            try
            {
                var directory = new DirectoryInfo(folderPath);

                // Newest first, keeping five: with eight files the three oldest are deleted, with
                // five or fewer none are.
                foreach (var toKill in directory.GetFiles()
                    .OrderByDescending(f => f.LastWriteTimeUtc)
                    .Skip(5))
                {
                    try
                    {
                        toKill.Delete();
                    }
                    catch (Exception exception)
                    {
                        this.Log().Info(exception, $"Failed to purge {toKill}.");
                    }
                }
            }
            catch (Exception exception)
            {
                // Reached when listing fails, for example when the crash folder does not exist.
                this.Log().Info(exception, $"Exception occured while deleting crashed folders.");
            }
        }

        private string GetMacPListPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Preferences/com.dalradex.jaltadex.plist";
        }
    }
}
