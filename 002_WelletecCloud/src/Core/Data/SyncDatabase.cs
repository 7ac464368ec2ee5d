using Welletec.Cloud.Net;

namespace Welletec.Cloud.Core.Data
{
    /// <summary>
    /// Opens the per-user sync database (sync roots, finalized items, cloud engine roots).
    /// </summary>
    public static class SyncDatabase
    {
        public static Database Create(string path)
        {
            return new Database(path);
        }
    }
}
