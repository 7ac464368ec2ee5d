using Welletec.Cloud.Net;

namespace Welletec.Cloud.Abstractions
{
    public class LoginDbSettings : ILoginDbSettings
    {
        private readonly ISettingsDbConnection _connection;

        public LoginDbSettings()
            : this(Splat.Locator.Current.GetService<ISettingsDbConnection>())
        {
        }

        public LoginDbSettings(ISettingsDbConnection connection)
        {
            _connection = connection;
        }

        public async Task<LoginRecord> Load(string userId)
        {
            var records = await _connection.SetUserId(userId).GetSettingsDbProvider().LoginSettings.AsQuery()
                .Where(r => r.UserId == userId).ToListAsync().ConfigureAwait(false);
            return records.FirstOrDefault();
        }

        public Task Save(LoginRecord record)
        {
            return _connection.SetUserId(record.UserId).GetSettingsDbProvider().LoginSettings.AddOrUpdate(record);
        }

        public Task Clear(string userId)
        {
            return _connection.SetUserId(userId).GetSettingsDbProvider().LoginSettings.DeleteWhere(r => r.UserId == userId);
        }
    }
}
