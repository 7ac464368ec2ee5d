using Welletec.Cloud.Net;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Opens the per-user repository database (server items and repositories).
    /// </summary>
    public static class RepositoryDatabase
    {
        public static Database Create(string path)
        {
            return new Database(path);
        }
    }
}
