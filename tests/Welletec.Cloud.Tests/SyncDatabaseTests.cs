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
