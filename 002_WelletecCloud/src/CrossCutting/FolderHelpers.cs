using System;
using System.IO;
using Splat;

namespace Welletec.CrossCutting
{
    public static class FolderHelpers
    {
        /// <summary>
        /// Deletes the folder if it exists; a failure is logged and reported as false.
        /// </summary>
        public static bool TryDelete(DirectoryInfo directory, bool recursive)
        {
            try
            {
                directory.Refresh();
                if (directory.Exists)
                {
                    directory.Delete(recursive);
                }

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
