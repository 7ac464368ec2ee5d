using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Splat;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// Folder listing, measuring and deleting. The files found in each folder are cached until
    /// <see cref="ClearCaches"/>, so measuring the same tree again does not walk the disk.
    /// </summary>
    public static class DirectoryHelpers
    {
        private const FileAttributes SkippedAttributes = FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint;

        private static readonly ConcurrentDictionary<string, List<FileSizeModel>> FilesCache =
            new ConcurrentDictionary<string, List<FileSizeModel>>(StringComparer.OrdinalIgnoreCase);

        private static readonly ConcurrentDictionary<string, DirectoryInfo[]> DirectoriesCache =
            new ConcurrentDictionary<string, DirectoryInfo[]>(StringComparer.OrdinalIgnoreCase);

        public static void ClearCaches()
        {
            FilesCache.Clear();
            DirectoriesCache.Clear();
        }

        /// <summary>
        /// The visible sub-folders of <paramref name="path"/> (hidden, system and linked folders are
        /// left out); an unreadable folder gives none.
        /// </summary>
        public static DirectoryInfo[] GetDirectories(string path)
        {
            return DirectoriesCache.GetOrAdd(path, p =>
            {
                try
                {
                    return new DirectoryInfo(p).GetDirectories()
                        .Where(d => (d.Attributes & SkippedAttributes) == 0)
                        .ToArray();
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    LogHost.Default.Debug($"Cannot list folders of {p}: {exception.Message}");
                    return Array.Empty<DirectoryInfo>();
                }
            });
        }

        /// <summary>
        /// The files that a backup of <paramref name="path"/> would take, skipping the folders in
        /// <paramref name="excludedFolders"/> and hidden, system and linked entries.
        /// </summary>
        public static List<FileSizeModel> GetBackupDirectorySize(string path, HashSet<string> excludedFolders)
        {
            var excluded = new HashSet<string>(excludedFolders ?? new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
            var result = new List<FileSizeModel>();
            var pending = new Stack<string>();
            pending.Push(path);
            while (pending.Count > 0)
            {
                var folder = pending.Pop();
                if (excluded.Contains(folder))
                {
                    continue;
                }

                result.AddRange(GetFiles(folder));
                foreach (var directory in GetDirectories(folder))
                {
                    pending.Push(directory.FullName);
                }
            }

            return result;
        }

        public static Task<List<FileSizeModel>> GetBackupDirectorySizeAsync(string path, HashSet<string> excludedFolders)
        {
            return Task.Run(() => GetBackupDirectorySize(path, excludedFolders));
        }

        /// <summary>
        /// Deletes everything below <paramref name="path"/>, clearing read-only attributes first, and
        /// the folder itself unless <paramref name="keepRootFolder"/>. Paths in
        /// <paramref name="excludedPaths"/> (and the folders holding them) are kept. Failures are logged.
        /// </summary>
        public static void ForceDeleteAll(string path, bool keepRootFolder, IEnumerable<string> excludedPaths)
        {
            var directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                return;
            }

            var excluded = new HashSet<string>(excludedPaths ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            var keptAnything = ForceDeleteContent(directory, excluded);
            if (!keepRootFolder && !keptAnything)
            {
                TryDeleteFolder(directory);
            }

            ClearCaches();
        }

        private static List<FileSizeModel> GetFiles(string folder)
        {
            return FilesCache.GetOrAdd(folder, f =>
            {
                try
                {
                    return new DirectoryInfo(f).GetFiles()
                        .Where(file => (file.Attributes & SkippedAttributes) == 0)
                        .Select(file => new FileSizeModel(file.FullName, file.Length, file.Attributes))
                        .ToList();
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    LogHost.Default.Debug($"Cannot list files of {f}: {exception.Message}");
                    return new List<FileSizeModel>();
                }
            });
        }

        /// <summary>
        /// Deletes the content of <paramref name="directory"/>; returns true when something was kept.
        /// </summary>
        private static bool ForceDeleteContent(DirectoryInfo directory, HashSet<string> excluded)
        {
            var keptAnything = false;
            foreach (var entry in directory.EnumerateFileSystemInfos())
            {
                if (excluded.Contains(entry.FullName))
                {
                    keptAnything = true;
                    continue;
                }

                if (entry is DirectoryInfo subDirectory && (entry.Attributes & FileAttributes.ReparsePoint) == 0)
                {
                    if (ForceDeleteContent(subDirectory, excluded))
                    {
                        keptAnything = true;
                        continue;
                    }

                    keptAnything |= !TryDeleteFolder(subDirectory);
                }
                else if (entry is DirectoryInfo link)
                {
                    keptAnything |= !TryDeleteFolder(link);
                }
                else
                {
                    keptAnything |= !FileHelpers.TryDelete(entry.FullName, true);
                }
            }

            return keptAnything;
        }

        private static bool TryDeleteFolder(DirectoryInfo directory)
        {
            try
            {
                directory.Attributes &= ~FileAttributes.ReadOnly;
                directory.Delete(false);
                return true;
            }
            catch (Exception exception)
            {
                LogHost.Default.Warn(exception, $"Failed to delete {directory.FullName}.");
                return false;
            }
        }
    }
}
