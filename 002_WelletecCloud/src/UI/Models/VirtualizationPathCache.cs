using System.Collections.Generic;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// A process-wide set of paths recorded as added. Every key maps to true.
    /// </summary>
    public class VirtualizationPathCache
    {
        static Dictionary<string, bool> _pathCache = new Dictionary<string, bool>();
        static object _pathLock = new object();

        /// <summary>
        /// Returns true only on first sight of a path. The lookup and the add happen under one lock,
        /// so of two threads adding the same path at once only one sees it first.
        /// </summary>
        static bool FetchFromCache(string path)
        {
            lock (_pathLock)
            {
                if (!_pathCache.TryGetValue(path, out var isDir))
                {
                    _pathCache.Add(path, true);
                    return true;
                }
            }
            return false;
        }

        public static bool AddToCache(string path)
        {            
            return FetchFromCache (path);          
        }

        /// <summary>
        /// Returns true if the path was present and has now been removed. A missing path leaves
        /// isDir false.
        /// </summary>
        public static bool RemoveFromCache(string path)
        {
            lock (_pathLock)
            {
                _pathCache.TryGetValue(path, out var isDir);
                if (isDir)
                {
                    _pathCache.Remove(path);
                }
                return isDir;
            }
        }

        public static void ClearCache()
        {
            lock (_pathLock)
            {
                _pathCache.Clear();
            }
        }
    }
}
