using SQLite;

namespace Welletec.Cloud.Core.Data
{
    /// <summary>
    /// Schema version of the sync database; its presence marks the local-path migration as done.
    /// </summary>
    public class DbVersionTable : DbTable<DbVersionTable.DbVersionRecord>
    {
        public const int CurrentVersion = 1;

        [Table("DbVersionTable")]
        public class DbVersionRecord
        {
            [PrimaryKey, Column("Id")]
            public int Id { get; set; }

            [Column("Version")]
            public int Version { get; set; }

            [Column("Updated")]
            public DateTime Updated { get; set; }
        }

        public DbVersionTable(SQLiteAsyncConnection connection) : base(connection)
        {
        }

        public async Task<bool> CheckIfTableExists()
        {
            var count = await Connection.ExecuteScalarAsync<int>(
                "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", "DbVersionTable").ConfigureAwait(false);
            return count > 0;
        }

        public Task CreateDbVersionTable()
        {
            return Initialize();
        }

        public Task<int> AddUpdateVersion()
        {
            return AddOrUpdate(new DbVersionRecord { Id = 1, Version = CurrentVersion, Updated = DateTime.UtcNow });
        }
    }
}
