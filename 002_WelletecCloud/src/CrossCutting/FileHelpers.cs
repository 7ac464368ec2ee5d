using System;
using System.IO;
using Splat;

namespace Welletec.CrossCutting
{
    public static class FileHelpers
    {
        public static bool TryDelete(FileInfo file, bool force)
        {
            return TryDelete(file.FullName, force);
        }

        /// <summary>
        /// Deletes the file if it exists; with <paramref name="force"/> a read-only, hidden or system
        /// attribute is cleared first. A failure is logged and reported as false.
        /// </summary>
        public static bool TryDelete(string path, bool force)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return true;
                }

                if (force)
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                }

                File.Delete(path);
                return true;
            }
            catch (Exception exception)
            {
                LogHost.Default.Warn(exception, $"Failed to delete {path}.");
                return false;
            }
        }
    }
}
