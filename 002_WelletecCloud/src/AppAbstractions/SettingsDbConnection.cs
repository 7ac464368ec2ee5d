using Welletec.Cloud.Net;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Keeps one settings database open: the one of the user last set.
    /// </summary>
    public class SettingsDbConnection : ISettingsDbConnection, IDisposable
    {
        private readonly object _lock = new object();
        private string _userId;
        private Database _database;
        private SettingsDbProvider _provider;

        public ISettingsDbConnection SetUserId(string userId)
        {
            lock (_lock)
            {
                if (_userId != userId)
                {
                    _userId = userId;
                    CloseDatabase();
                }
            }
            return this;
        }

        public SettingsDbProvider GetSettingsDbProvider()
        {
            lock (_lock)
            {
                if (_provider == null)
                {
                    var path = Database.GenerateDbFileName(CrossSolution.CrossSolutionSettings.AppDataPath, _userId + "-settings");
                    _database = new Database(path);
                    _provider = new SettingsDbProvider(_database);
                    _provider.Initialize();
                }
                return _provider;
            }
        }

        private void CloseDatabase()
        {
            _database?.Dispose();
            _database = null;
            _provider = null;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                CloseDatabase();
            }
        }
    }
}
