using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Core.SyncStatusServer;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Xunit;

namespace Welletec.Cloud.Tests
{
    public class SyncDatabaseTests
    {
        [Fact]
        public async Task FinalizedUploadsAreReadBackByTheRecentFilesQuery()
        {
            var path = Database.GenerateDbFileName(CrossSolutionSettings.AppDataPath, Guid.NewGuid().ToString("N") + "-sync");
            using var database = SyncDatabase.Create(path);
            var provider = new SyncDbProvider(database);
            await provider.Initialize();
            await provider.FinalizedTable.AddOrUpdate(new FinalizedRecord
            {
                Path = "/home/u/Documents/a.txt", Checksum = "AB", IsUpload = true, Size = 3, RecordLastModified = DateTimeOffset.Now
            });
            await provider.FinalizedTable.AddOrUpdate(new FinalizedRecord
            {
                Path = "/home/u/Devices/b.txt", Checksum = "CD", IsUpload = false, Size = 4, RecordLastModified = DateTimeOffset.Now
            });

            var page = await provider.FinalizedTable.Query(
                "SELECT * FROM FinalizedRecord WHERE Checksum IS NOT NULL AND IsUpload = 1 AND RecordLastModified >= ? " +
                "ORDER BY RecordLastModified DESC LIMIT ? OFFSET ? ", DateTime.Now.AddDays(-7), 100, 0);

            Assert.Equal("/home/u/Documents/a.txt", Assert.Single(page).Path);
            Assert.Equal(2, await provider.FinalizedTable.Count(x => !string.IsNullOrEmpty(x.Checksum)));
            Assert.True(File.Exists(path));
        }

        [Fact]
        public async Task VersionTableMarksTheLocalPathMigrationDone()
        {
            using var database = SyncDatabase.Create(Database.GenerateDbFileName(CrossSolutionSettings.AppDataPath, Guid.NewGuid().ToString("N") + "-sync"));
            var provider = new SyncDbProvider(database);
            await provider.Initialize();

            Assert.False(await provider.DbVersionTable.CheckIfTableExists());
            await provider.DbVersionTable.CreateDbVersionTable();
            await provider.DbVersionTable.AddUpdateVersion();
            Assert.True(await provider.DbVersionTable.CheckIfTableExists());
        }

        [Fact]
        public async Task UserSettingsColumnsAreUpdatedByName()
        {
            var connection = new SettingsDbConnection();
            var settings = connection.SetUserId(Guid.NewGuid().ToString("N")).GetSettingsDbProvider();
            await settings.UserSettings.Add(new UserSettingsRecord());

            await settings.UserSettings.Execute($"UPDATE {UserSettingsRecord.TableName} SET {nameof(UserSettingsRecord.DevicesFolderPath)} = ?", "/home/u/Devices");

            var row = (await settings.UserSettings.AsQuery().ToListAsync()).Single();
            Assert.Equal("/home/u/Devices", row.DevicesFolderPath);
            connection.Dispose();
        }

        [Fact]
        public void JsonSettingsAreKeptPerType()
        {
            JsonSettingsManager.SaveSettings(new JsonLISettings { UserId = "user-1" });
            JsonSettingsManager.SaveSettings(new JsonUpdateSettings { ManualUpdatesAttempts = 2 });

            Assert.True(JsonSettingsManager.SettingsExist());
            Assert.Equal("user-1", ((JsonLISettings)JsonSettingsManager.LoadSettings(typeof(JsonLISettings))).UserId);
            Assert.Equal(2, ((JsonUpdateSettings)JsonSettingsManager.LoadSettings(typeof(JsonUpdateSettings))).ManualUpdatesAttempts);
        }

        [Fact]
        public async Task PipeServerAnswersEachLine()
        {
            var name = "welletec-test-" + Guid.NewGuid().ToString("N");
            using var server = PipeServerFactory.Create(name, 512, 64, 1, s => "echo:" + s);
            server.Start();

            using var client = new NamedPipeClientStream(".", name, PipeDirection.InOut);
            await client.ConnectAsync(5000);
            using var writer = new StreamWriter(client, leaveOpen: true);
            await writer.WriteLineAsync("ping");
            await writer.FlushAsync();
            using var reader = new StreamReader(client, leaveOpen: true);
            Assert.Equal("echo:ping", await reader.ReadLineAsync());

            server.Stop();
        }
    }
}
