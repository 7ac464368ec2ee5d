/*
 * Moves a file or folder into a "V-Drive" subfolder of the user's configured devices folder, using
 * the Win32 MoveFileEx call with short retries and doubling delays. A single file or same-volume
 * folder goes through one MoveFileEx call. Folders that must be merged or moved across volumes are
 * walked recursively and moved file by file. When the existing destination file is newer than the
 * source, the move goes to a copy name instead. The devices folder comes from an AppDataContext
 * that is resolved through the Splat locator on first use and then cached.
 * FileSystemWatcherDefault forwards a FileSystemWatcher through IFileSystemWatcher and hands moves
 * to FileMover with overwrite on.
 */
using Microsoft.Win32;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Splat;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Threading;
using System.Windows;

namespace Welletec.Cloud.UI.Platform
{
    public class FileMover
    {
        /// <summary>
        /// Resolved on the first MoveItemWithRetry call and then shared by every later call,
        /// because it is static.
        /// </summary>
        private static AppDataContext? _appDataContext;
        /// <summary>
        /// The values match the Win32 MoveFileEx dwFlags constants. COPY_ALLOWED lets a move across
        /// volumes fall back to copy and delete, and WRITE_THROUGH makes the call return only after
        /// the data is flushed.
        /// </summary>
        [Flags]
        private enum MoveFileFlags : uint
        {
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
            MOVEFILE_COPY_ALLOWED = 0x00000002,
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            MOVEFILE_WRITE_THROUGH = 0x00000008
        }

        /// <summary>
        /// SetLastError = true is what lets Marshal.GetLastWin32Error report the failure code of
        /// this exact call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);


        /// <summary>
        /// If the source is missing, the method returns without doing anything. The destination is
        /// DevicesFolderPath\V-Drive\&lt;name&gt;, so C:\in\a.txt with devices folder D:\dev goes
        /// to D:\dev\V-Drive\a.txt. Any exception, including a missing setting, reaches the caller
        /// wrapped in a plain Exception whose message holds the inner one.
        /// </summary>
        public static void MoveItemWithRetry(string sourcePath, bool overwrite)
        {
            try
            {
                _appDataContext ??= Locator.Current.GetService<AppDataContext>();
                if(!(File.Exists(sourcePath) || Directory.Exists(sourcePath)))
                {
                    return;
                }
                string vDrivePath = _appDataContext.UserSettings?.DevicesFolderPath ?? throw new InvalidOperationException("UserSettings or DevicesFolderPath is not set.");
                vDrivePath = Path.Combine(Path.Combine(vDrivePath, "V-Drive"), Path.GetFileName(sourcePath));
                var flags = MoveFileFlags.MOVEFILE_COPY_ALLOWED | MoveFileFlags.MOVEFILE_WRITE_THROUGH;
                if (overwrite)
                    flags |= MoveFileFlags.MOVEFILE_REPLACE_EXISTING;
                // Traced backoff: if attempt 1 fails, it sleeps 200 ms and the delay becomes 400.
                // If attempt 2 fails, it sleeps 400 ms. If attempt 3 fails, the method throws, so
                // the 5000 ms cap is not reached with three attempts.
                int attempt = 0;
                int delayMs = 200;
                int maxRetries = 3;
                while (attempt++ < maxRetries)
                {
                    // Merging runs when overwrite is set and both folders exist, or when a folder
                    // moves to a new destination on another volume. In every other case the whole
                    // file or folder goes through a single MoveFileEx call.
                    if ((overwrite == true && Directory.Exists(sourcePath) && Directory.Exists(vDrivePath))
                        || (Directory.Exists(sourcePath) && !Directory.Exists(vDrivePath)
                            && !string.Equals(Path.GetPathRoot(Path.GetFullPath(sourcePath)), Path.GetPathRoot(Path.GetFullPath(vDrivePath)), StringComparison.OrdinalIgnoreCase)))
                    {
                        // MergeFolders swallows its own errors, so the loop ends here whether or
                        // not every file moved.
                        MergeFolders(sourcePath, vDrivePath, overwrite);
                        break;
                    }

                    // FileInfo is created again on each attempt, so the timestamps are read fresh
                    // after a retry or a name change.
                    FileInfo f1 = new FileInfo(sourcePath);
                    FileInfo f2 = new FileInfo(vDrivePath);

                    if (f1.Exists && f2.Exists)
                    {
                        if (f2.LastWriteTimeUtc > f1.LastWriteTimeUtc)
                        {
                            // destination is newer, need unique filename
                            vDrivePath = PathHelper.GetNextAvailableCopyFileName(vDrivePath);
                        }
                    }

                    // If the destination exists, is not newer and overwrite is false, the call
                    // fails with a code outside the transient set. That ends the loop at once.
                    if (!MoveFileEx(sourcePath, vDrivePath, flags))
                    {
                        var error = Marshal.GetLastWin32Error();

                        // Non-transient codes fail on the first attempt. Transient ones fail only
                        // once the last attempt is used, and the resulting IOException is then
                        // wrapped by the outer catch.
                        if (!IsTransientError(error) || attempt >= maxRetries)
                        {
                            ThrowMoveFileException(error);
                        }

                        Thread.Sleep(delayMs);
                        delayMs =
                            Math.Min(delayMs * 2, 5000);
                    }
                    else
                    {
                        break; // success
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"MoveFileEx failed with error :{ex}");
            }
        }
        /// <summary>
        /// Only these four codes are retried. Every other failure code is final at once.
        /// </summary>
        static bool IsTransientError(int error)
        {
            return error == 32   // sharing violation
                || error == 5    // access denied (race)
                || error == 145  // target not empty (race)
                || error == 87;  // invalid parameter
        }

        /// <summary>
        /// Codes without a fixed message are shown in decimal and hex; for example, 2 becomes
        /// "MoveFileEx failed with error 2 (0x2).".
        /// </summary>
        static void ThrowMoveFileException(int errorCode)
        {
            string message = errorCode switch
            {
                5 => "Access denied while moving file/folder.",
                183 => "Destination already exists (cannot overwrite non-empty directory).",
                3 => "Destination path not found.",
                32 => "File is in use by another process.",
                145 => "Destination directory not empty.",
                _ => $"MoveFileEx failed with error {errorCode} (0x{errorCode:X})."
            };
            throw new IOException(message);
        }

        // Merge files/folders from src into dest folder by folder
        private static void MergeFolders(string sourceDir, string destDir, bool overwrite, int attempt = 1)
        {
            // Root files are moved first, always with overwrite on, and then subfolders are merged
            // depth first, each removed once empty. The overwrite argument only travels down the
            // recursion. If some source file has no mirror at the destination, the whole pass runs
            // again, up to attempt 3, and every exception is swallowed.
            try
            {
                // CreateDirectory does nothing when the folder already exists, so merging into an
                // existing destination works.
                Directory.CreateDirectory(destDir);

                // Move all files in root
                foreach (string file in Directory.EnumerateFiles(sourceDir))
                {
                    string destFile = Path.Combine(destDir, Path.GetFileName(file));
                        MoveFileWithRetry(file, destFile, overwrite: true); // Always overwrite inside folder
                }

                // Move/merge all subfolders
                foreach (string subdir in Directory.EnumerateDirectories(sourceDir))
                {
                    string destSubdir = Path.Combine(destDir, Path.GetFileName(subdir));
                    MergeFolders(subdir, destSubdir, overwrite);
                    TryDeleteDirectory(subdir); // Only if all moved/deleted
                }

                // When finished, if source empty, delete it
                if (Directory.EnumerateFiles(sourceDir, "*", SearchOption.AllDirectories)
                        .All(srcFile =>
                        {
                            // A file found under sourceDir is mapped to the same relative spot
                            // under destDir; for example, C:\a\b\c.txt under C:\a becomes
                            // destDir\b\c.txt. All() on an empty source is true, so an emptied
                            // source goes straight to deletion.
                            var relative = Path.GetRelativePath(sourceDir, srcFile);
                            string destMirrorFile = Path.Combine(destDir, relative);
                            return File.Exists(destMirrorFile);
                        }))
                {
                    TryDeleteDirectory(sourceDir);
                }
                else if (attempt < 3)
                {
                    // Recheck source directory for locked files and retry
                    MergeFolders(sourceDir, destDir, overwrite,attempt+1); // Retry once or twice more
                }
            }
            catch
            {
                // Ignore errors
            }
        }

        /// <summary>
        /// This uses the same three attempts and doubling delay as MoveItemWithRetry, but it gives
        /// up silently instead of throwing, so one stuck file does not stop the merge.
        /// </summary>
        private static void MoveFileWithRetry(string sourceFile, string destFile, bool overwrite)
        {
            try
            {
                if (!File.Exists(sourceFile)) return;
                var flags = MoveFileFlags.MOVEFILE_COPY_ALLOWED | MoveFileFlags.MOVEFILE_WRITE_THROUGH;
                if (overwrite) flags |= MoveFileFlags.MOVEFILE_REPLACE_EXISTING;

                int retryCount = 0, delayMs = 200, maxRetries = 3;
                while (retryCount++ < maxRetries)
                {
                    // Always recheck existence before move in case of rare manual copy or delayed sharing
                    FileInfo src = new FileInfo(sourceFile);
                    FileInfo dest = new FileInfo(destFile);

                    // A newer destination file is kept, and the source moves to a copy name beside
                    // it.
                    if (src.Exists && dest.Exists)
                    {
                        if (dest.LastWriteTimeUtc > src.LastWriteTimeUtc)
                        {
                            // destination is newer, need unique filename
                            destFile = PathHelper.GetNextAvailableCopyFileName(destFile);
                        }
                    }

                    if (MoveFileEx(sourceFile, destFile, flags))
                        break;
                    int error = Marshal.GetLastWin32Error();
                    // Non-transient codes and the last attempt both end the loop without an error.
                    // The source file is then left in place for MergeFolders' recheck.
                    if (!IsTransientError(error) || retryCount >= maxRetries)
                        break;
                    Thread.Sleep(delayMs);
                    delayMs = Math.Min(delayMs * 2, 5000);
                }
            }
            catch
            {
                // Ignore single file-level errors
            }
        }
        /// <summary>
        /// The delete is non-recursive, so it only removes a directory that is already empty, and
        /// any failure is ignored.
        /// </summary>
        private static void TryDeleteDirectory(string path)
        {
            try { if (Directory.Exists(path)) Directory.Delete(path, false); } catch { }
        }
    }



    public class FileSystemWatcherDefault : IFileSystemWatcher, IEnableLogger
    {
        /// <summary>
        /// Handlers attach straight to the inner watcher, so they fire when that watcher is
        /// disposed.
        /// </summary>
        public event EventHandler? Disposed
        {
            add => _watcher.Disposed += value;
            remove => _watcher.Disposed -= value;
        }
        /// <summary>
        /// Created with the wrapper and owned by it. It is released only through Dispose.
        /// </summary>
        private readonly FileSystemWatcher _watcher = new FileSystemWatcher();


        public NotifyFilters NotifyFilter
        {
            get => _watcher.NotifyFilter;
            set => _watcher.NotifyFilter = value;
        }

        public bool EnableRaisingEvents
        {
            get => _watcher.EnableRaisingEvents;
            set => _watcher.EnableRaisingEvents = value;
        }

        public string Filter
        {
            get => _watcher.Filter;
            set => _watcher.Filter = value;
        }

        public bool IncludeSubdirectories
        {
            get { return _watcher.IncludeSubdirectories; }
            set { _watcher.IncludeSubdirectories = value; }
        }

        public int InternalBufferSize
        {
            get { return _watcher.InternalBufferSize; }
            set { _watcher.InternalBufferSize = value; }
        }

        public string Path
        {
            get { return _watcher.Path; }
            set { _watcher.Path = value; }
        }

        /// <summary>
        /// The file events are forwarded by add and remove alone, so handlers receive the inner
        /// FileSystemWatcher as sender, not this wrapper.
        /// </summary>
        public event FileSystemEventHandler? Changed
        {
            add => _watcher.Changed += value;
            remove => _watcher.Changed -= value;
        }

        public event FileSystemEventHandler? Created
        {
            add => _watcher.Created += value;
            remove => _watcher.Created -= value;
        }

        public event FileSystemEventHandler? Deleted
        {
            add => _watcher.Deleted += value;
            remove => _watcher.Deleted -= value;
        }

        public event ErrorEventHandler? Error
        {
            add => _watcher.Error += value;
            remove => _watcher.Error -= value;
        }

        public event RenamedEventHandler? Renamed
        {
            add => _watcher.Renamed += value;
            remove => _watcher.Renamed -= value;
        }
        public FileSystemWatcherDefault() { }

        public void Dispose()
        {
            _watcher.Dispose();
        }

        /// <summary>
        /// Always moves with overwrite on, so an older or equal destination file is replaced.
        /// Failures reach the caller as the wrapped Exception from FileMover.
        /// </summary>
        public void MoveItemsToVdrive(string sourcePath)
        {
            try
            {
                FileMover.MoveItemWithRetry(sourcePath, true);
            }
            catch
            {
                throw;
            }

        }

    }

}
