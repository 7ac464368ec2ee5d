namespace Welletec.CrossCutting
{
    public static class ServerPathHelper
    {
        /// <summary>
        /// Splits a server path into its last segment and the path of its parent folder, e.g.
        /// "/a/b/c" gives ("c", "/a/b") and "/c" gives ("c", "/").
        /// </summary>
        public static (string FileName, string ParentPath) GetFileNameAndParentPath(string serverPath)
        {
            var separator = PathHelper.ServerDirectorySeparatorChar;
            var path = serverPath.Length > 1 ? serverPath.TrimEnd(separator) : serverPath;
            var index = path.LastIndexOf(separator);
            if (index < 0)
            {
                return (path, PathHelper.ServerDirectorySeparator);
            }

            var parent = index == 0 ? PathHelper.ServerDirectorySeparator : path.Substring(0, index);
            return (path.Substring(index + 1), parent);
        }
    }
}
