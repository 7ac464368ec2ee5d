using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// Local and server path helpers. Server paths always use '/'.
    /// </summary>
    public class PathHelper
    {
        public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;

        public const char ServerDirectorySeparatorChar = '/';

        public const string ServerDirectorySeparator = "/";

        /// <summary>
        /// The local path with one trailing directory separator.
        /// </summary>
        public static string MakeTerminated(string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + DirectorySeparatorChar;
        }

        /// <summary>
        /// The server path with one trailing '/'.
        /// </summary>
        public static string MakeServerPathTerminated(string serverPath)
        {
            return serverPath.TrimEnd(ServerDirectorySeparatorChar) + ServerDirectorySeparator;
        }

        /// <summary>
        /// The first of "name (1).ext", "name (2).ext", ... that does not exist yet next to <paramref name="filePath"/>.
        /// </summary>
        public static string GetNextAvailableCopyFileName(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(filePath);
            var extension = Path.GetExtension(filePath);
            for (var i = 1; ; i++)
            {
                var candidate = Path.Combine(directory, $"{name} ({i}){extension}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        /// <summary>
        /// The <paramref name="count"/> folder paths a copy of <paramref name="folderPath"/> would take
        /// next: "folder (1)" to "folder (count)".
        /// </summary>
        public static IEnumerable<string> GetFewNextFolderPaths(string folderPath, int count)
        {
            var path = folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            for (var i = 1; i <= count; i++)
            {
                yield return $"{path} ({i})";
            }
        }

        /// <summary>
        /// Tells whether a local path is a given folder or lies inside it (case-insensitive).
        /// </summary>
        public class IsInstance
        {
            public IsInstance(string folderPath)
            {
                FolderPath = folderPath;
            }

            public string FolderPath { get; }

            public bool Matches(string path)
            {
                if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(FolderPath))
                {
                    return false;
                }

                return string.Equals(MakeTerminated(path), MakeTerminated(FolderPath), StringComparison.OrdinalIgnoreCase)
                       || path.StartsWith(MakeTerminated(FolderPath), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
