using System.IO;
using SQLite;

namespace Welletec.Cloud.Net
{
    /// <summary>
    /// One SQLite database file under the app-data folder.
    /// </summary>
    public class Database : IDisposable
    {
        public SQLiteAsyncConnection Connection { get; }

        public string FilePath { get; }

        public Database(string filePath)
        {
            FilePath = filePath;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            Connection = new SQLiteAsyncConnection(filePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
        }

        public static string GenerateDbFileName(string root, string name)
        {
            return Path.Combine(root, name + ".db");
        }

        public void Dispose()
        {
            Connection.CloseAsync().Wait();
        }
    }
}
