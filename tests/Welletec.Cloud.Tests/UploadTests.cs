using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.ViewModels;
using Caliburn.Micro;
using System.Reactive.Linq;
using Welletec.CrossCutting;
using Splat;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// Backing a folder up to the server stand-in through the program's sync states: a backed-up folder
    /// <c>Docs</c> with a.txt (5 B), b.bin (150 kB) and Sub/c.txt, then an edit, a rename, a backtrack and a
    /// file bigger than the plan. Only the Cloud Files layer and the shell are doubled.
    /// </summary>
    [Collection("Locator")]
    public class UploadTests : IClassFixture<CloudServerFixture>
    {
        private static readonly CancellationToken None = CancellationToken.None;

        /// <summary>Stands in for the shell (<see cref="IPlatform"/>): keeps the error notices shown.</summary>
        public class NoticePlatform : InlineUiPlatform
        {
            public readonly List<string> Errors = new List<string>();
            public readonly List<string> BacktrackNotices = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == nameof(IPlatform.NotifyError))
                {
                    Errors.Add((string)args[1]);
                }
                if (targetMethod.Name == nameof(IPlatform.ShowSystemNotificationForBacktrack))
                {
                    BacktrackNotices.Add((string)args[0]);
                }
                return base.Invoke(targetMethod, args);
            }
        }

        private static string Backup => ClientInfo.Instance.BackupRepositoryName;

        /// <summary>A new user who picked the folder Docs to back up, as the backup screen stores the choice.</summary>
        private static async Task<(TestSession, string)> StartWithDocs()
        {
            var s = await TestSessions.Start("upload-", HostDouble.Create<IVirtualFilesystem>());
            var docs = Path.Combine(s.Root, "Docs");
            Directory.CreateDirectory(Path.Combine(docs, "Sub"));
            await File.WriteAllTextAsync(Path.Combine(docs, "a.txt"), "hello");
            await File.WriteAllBytesAsync(Path.Combine(docs, "b.bin"), Enumerable.Range(0, 150_000).Select(i => (byte)i).ToArray());
            await File.WriteAllTextAsync(Path.Combine(docs, "Sub", "c.txt"), "sub");
            var repository = s.Sync.ServerMetadata.GetOrCreateRepositoryByName(Backup);
            repository.DeviceType = "DESKTOP";
            repository.DisplayName = "This PC";
            await s.Sync.RepoDbProvider.RepositoryCache.GetOrCreateRepositoryRecord(repository);
            await s.Sync.ClientMetadata.AddSyncRoot(new SyncRoot { Path = docs, RepositoryName = Backup, Active = true }, "DESKTOP", null);
            return (s, docs);
        }

        private static async Task<SyncTriggers> Run(IState<SyncStates, SyncTriggers, SyncDataContext> state, SyncTriggers trigger, TestSession s)
        {
            await state.OnEntry(trigger, s.Sync);
            return await state.Execute();
        }

        /// <summary>The pre-sync poll of the backup roots, then a syncing pass.</summary>
        private static async Task<SyncTriggers> Sync(TestSession s)
        {
            await new Watchdog(s.Sync).PollExisting(SyncingPhases.CheckFileUpdates);
            var uploaded = new RecentFileListService(s.App, s.Sync, s.Sync.SyncProgress, new UploadDelayer(s.App));
            return await Run(new SyncingState(s.Limiter, uploaded), SyncTriggers.Sync, s);
        }

        /// <summary>The first passes of a new user: the backup repository is made on the way, then the files go up.</summary>
        private static async Task UploadDocs(TestSession s)
        {
            Assert.Equal(SyncTriggers.ConfigFetch, await Sync(s));
            Assert.Equal(SyncTriggers.ReportSyncState, await Run(new ConfigurationUpdateState(), SyncTriggers.ConfigFetch, s));
            Assert.Equal(SyncTriggers.VersionIsUpToDate, await Sync(s));
            Assert.Empty(s.Sync.ClientMetadata.GetAllChanges());
        }

        private static string ServerPath(TestSession s, string docs, string relative) =>
            PathMetadataProvider.Combine(s.Sync.ClientMetadata.GetSyncRoots().Single(r => r.Path == docs).ServerPath, relative);

        private static async Task<byte[]> Download(TestSession s, string serverPath)
        {
            using var content = new MemoryStream();
            await (await s.Sync.Client.DownloadFile(Backup, serverPath, None)).CopyToAsync(content);
            return content.ToArray();
        }

        private static async Task Edit(string path, string text)
        {
            await File.WriteAllTextAsync(path, text);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public async Task ANewBackupFolderGoesUpInItsFoldersAndAnEditAsANewVersion()
        {
            var (s, docs) = await StartWithDocs();
            await UploadDocs(s);

            var items = await s.Sync.Client.GetRepositoryItems(Backup, None);
            Assert.Contains(items, i => i.ServerPath == ServerPath(s, docs, "Sub") && i.Checksum == null);
            Assert.Equal("hello"u8.ToArray(), await Download(s, ServerPath(s, docs, "a.txt")));
            Assert.Equal(await File.ReadAllBytesAsync(Path.Combine(docs, "b.bin")), await Download(s, ServerPath(s, docs, "b.bin")));
            Assert.Equal("sub"u8.ToArray(), await Download(s, ServerPath(s, docs, "Sub/c.txt")));

            await Edit(Path.Combine(docs, "a.txt"), "hello again");
            Assert.Equal(SyncTriggers.VersionIsUpToDate, await Sync(s));
            Assert.Equal("hello again"u8.ToArray(), await Download(s, ServerPath(s, docs, "a.txt")));
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task ARenameMovesTheFileOnTheServer()
        {
            var (s, docs) = await StartWithDocs();
            await UploadDocs(s);
            s.Sync.ClientMetadata.Start();

            File.Move(Path.Combine(docs, "b.bin"), Path.Combine(docs, "renamed.bin"));
            await TestSessions.WaitFor(() => s.Sync.ClientMetadata.HasChanges(ChangeType.ClientMove));
            Assert.Equal(SyncTriggers.VersionIsUpToDate, await Sync(s));

            var files = (await s.Sync.Client.GetRepositoryItems(Backup, None)).Where(i => i.Checksum != null).Select(i => i.ServerPath);
            Assert.Equal(new[] { "a.txt", "renamed.bin", "Sub/c.txt" }.Select(n => ServerPath(s, docs, n)).OrderBy(p => p), files.OrderBy(p => p));
            Assert.Equal(await File.ReadAllBytesAsync(Path.Combine(docs, "renamed.bin")), await Download(s, ServerPath(s, docs, "renamed.bin")));
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task EastOfUtcADayPickedOnTheBacktrackScreenRestoresToItsLocalEndAndALaterEditStillGoesUp()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.True(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now) > TimeSpan.Zero);
                var (s, docs) = await StartWithDocs();
                await UploadDocs(s);
                Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IWindowViewManager>());
                var service = new BacktrackService(s.App.AppStatus, s.Sync.Client, s.App.UserSettings, null, new DeviceStorageCalculator(s.Sync));
                s.App.BacktrackDetails.RepositoryName = Backup;

                // The screen shows the days of changes the server counts in this time zone; the user picks the last.
                var selection = new BacktrackSelectionViewModel(s.App, HostDouble.Create<IWindowViewManager>(), service, InlineUiPlatform.Create());
                await ((IActivate)selection).ActivateAsync(None);
                await TestSessions.WaitFor(() => selection.IsLoaded);
                var day = selection.TrackDataFor30Days.Last().Date;
                selection.SelectionCommand.Execute(selection.TrackDataFor30Days.Last()).Subscribe();
                selection.ContinueCommand.Execute().Subscribe();
                selection.SelectionConfirmDialogueConfirmCommand.Execute().Subscribe();
                await ((IActivate)new BacktrackInProgressViewModel(s.App, service, InlineUiPlatform.Create(), HostDouble.Create<IWindowViewManager>())).ActivateAsync(None);
                await TestSessions.WaitFor(() => s.App.BacktrackStatus == BacktrackStatusEnum.Completed);
                var history = Assert.Single(await s.Sync.Client.GetBacktrackHistory(TimeZoneInfo.Local.Id, None), h => h.RepositoryName == Backup);
                var endOfDay = TimeZoneInfo.ConvertTimeToUtc(new DateTime(day.Year, day.Month, day.Day, 23, 59, 59, 999), TimeZoneInfo.Local);
                Assert.Equal(endOfDay, history.RestoreToTime.Value.ToUniversalTime());

                // A backtrack the server does not start ends on the failed screen, with its notice shown once.
                var refused = DispatchProxy.Create<IPlatform, NoticePlatform>();
                s.App.BacktrackDetails.RepositoryName = "no-such-device";
                await ((IActivate)new BacktrackInProgressViewModel(s.App, service, refused, HostDouble.Create<IWindowViewManager>())).ActivateAsync(None);
                await TestSessions.WaitFor(() => ((NoticePlatform)(object)refused).BacktrackNotices.Count > 0);
                await Task.Delay(500);
                Assert.Equal(new[] { Strings.BacktrackToolbarBarFailedHeaderText1 }, ((NoticePlatform)(object)refused).BacktrackNotices);
                s.App.BacktrackDetails.RepositoryName = Backup;

                await Edit(Path.Combine(docs, "a.txt"), "after backtrack");
                Assert.Equal(SyncTriggers.VersionIsUpToDate, await Sync(s));
                Assert.Equal("after backtrack"u8.ToArray(), await Download(s, ServerPath(s, docs, "a.txt")));
                s.Sync.Shutdown();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async Task AFileBiggerThanThePlanShowsTheCloudFullNoticeAndOnceDeletedUploadsResume()
        {
            var (s, docs) = await StartWithDocs();
            await UploadDocs(s);
            s.App.ClientStatus.UserInfo.AllowedSpace = 200_000;
            var big = Path.Combine(docs, "big.bin");
            await File.WriteAllBytesAsync(big, new byte[250_000]);

            Assert.Equal(SyncTriggers.CommunicationFailure, await Sync(s));
            var platform = DispatchProxy.Create<IPlatform, NoticePlatform>();
            var parked = new ParkedState(platform, s.Limiter, new AppSettings(),
                new RecentFileListService(s.App, s.Sync, s.Sync.SyncProgress, new UploadDelayer(s.App)));
            Assert.Equal(SyncTriggers.ServerError, await Run(parked, SyncTriggers.CommunicationFailure, s).WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(SyncError.CloudFull, s.App.ClientStatus.SyncStateError);
            Assert.Equal(new[] { Strings.NotifyErrorCloudFull }, ((NoticePlatform)(object)platform).Errors);

            File.Delete(big);
            await File.WriteAllTextAsync(Path.Combine(docs, "d.txt"), "small");
            Assert.Equal(SyncTriggers.VersionIsUpToDate, await Sync(s));
            Assert.Equal("small"u8.ToArray(), await Download(s, ServerPath(s, docs, "d.txt")));
            Assert.Empty(s.Sync.ClientMetadata.GetAllChanges());
            s.Sync.Shutdown();
        }
    }
}
