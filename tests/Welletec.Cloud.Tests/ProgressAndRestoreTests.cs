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
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Splat;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The toolbar's progress over an upload pass, restore and download-all into the backed-up folder, the backtrack
    /// target and the first-delete notice, through the program's own per-user stack against the server stand-in.
    /// </summary>
    [Collection("Locator")]
    public class ProgressAndRestoreTests : IClassFixture<CloudServerFixture>
    {
        private static readonly CancellationToken None = CancellationToken.None;

        private static readonly Dictionary<string, string> RootFolder = new() { ["Is-Root-Backup-Folder"] = "true" };

        [Fact]
        public async Task TheToolbarProgressFollowsAnUploadPassAndShowsDoneAfterIt()
        {
            var s = await TestSessions.Start("progress-", DispatchProxy.Create<IVirtualFilesystem, SyncServiceTests.CloudFilesDouble>());
            var folder = await TestSessions.AddBackupFolder(s, "Docs");
            await File.WriteAllTextAsync(Path.Combine(folder, "a.txt"), "aaaaa");
            await File.WriteAllBytesAsync(Path.Combine(folder, "b.bin"), new byte[150_000]);
            var queued = new List<int>();
            s.Sync.SyncProgressProxy.On_SyncProgress += p =>
            {
                if (p.QueuedUploads != null)
                {
                    queued.Add(p.QueuedUploads.Value);
                }
            };
            var progress = (SyncProgressService)s.Sync.SyncProgress;

            // The poll queues both files: the toolbar counts them before anything moves.
            await s.Sync.ClientMetadata.PollExisting(new List<string> { folder }, None);
            await TestSessions.WaitFor(() => progress.TotalTransfers == 2 && progress.RemainingDownloads == 2);
            Assert.Equal(0, progress.CurrentProgress);

            // The pass as the state machine runs it: each finished upload shrinks the queue, and the phase
            // the pass ends with stays after the one-second progress windows have passed.
            var state = new SyncingState(s.Limiter, new RecentFileListService(s.App, s.Sync, progress, new UploadDelayer(s.App)));
            await state.OnEntry(SyncTriggers.Progress, s.Sync);
            Assert.Equal(SyncTriggers.VersionIsUpToDate, await state.Execute());
            Assert.Equal(new[] { 2, 1, 0 }, queued);
            await TestSessions.WaitFor(() => progress.CurrentProgress == 1 && progress.CurrentTransfers == 2);
            Assert.Equal((150_005L, 0), (progress.TotalTransfersBytes, progress.RemainingDownloads));
            await Task.Delay(1500);
            Assert.Equal(SyncingPhases.Complete, progress.SyncingPhase);
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task RestoreAndDownloadAllLandInTheFolderTheResolverMapsTheBackupRootTo()
        {
            var s = await TestSessions.Start("restore-");
            var resolver = new WindowsPathResolver();

            // A folder chosen for backup is stored at its local path in the form the resolver reads back.
            var chosen = new SyncRoot { Path = @"D:\Data\Docs", RepositoryName = ClientInfo.Instance.BackupRepositoryName, Active = true };
            var added = await s.Sync.ClientMetadata.AddSyncRoot(chosen, "DESKTOP", null);
            Assert.Equal("/D/Data/Docs", added.ServerPath);
            Assert.Equal(@"D:\Data\Docs", resolver.MapServerToLocalPath(added.ServerPath));
            await s.Sync.ClientMetadata.RemoveSyncRoot(added);

            // Another device backed up C:\Users\bob\<name>: restored here, it lands in this user's profile folder
            // of that name (on Linux the resolver's "\" stays part of the folder name).
            var other = "OTHER-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var name = "Docs-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await s.Sync.Client.CreateRepository(other, new Dictionary<string, string> { ["deviceType"] = "DESKTOP" }, None);
            await s.Sync.Client.CreateFolder(other, null, "C", "/");
            await s.Sync.Client.CreateFolder(other, null, "Users", "/C");
            await s.Sync.Client.CreateFolder(other, null, "bob", "/C/Users");
            await s.Sync.Client.CreateFolder(other, null, name, "/C/Users/bob", RootFolder);
            await s.Sync.Client.CreateFolder(other, null, "Sub", "/C/Users/bob/" + name);
            await s.Sync.Client.UploadFile(other, null, $"/C/Users/bob/{name}/r.txt", new MemoryStream("restored"u8.ToArray()), None);
            await s.Sync.Client.UploadFile(other, null, $"/C/Users/bob/{name}/Sub/s.txt", new MemoryStream("sub"u8.ToArray()), None);
            var target = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\" + name;

            ((OnBoardingDetails)TestSessions.Internal(s.App, "OnBoardingDetails")).RestoreRepositoryName = other;
            var state = new RestoreState(resolver, new UserInfoTask(s.Sync), new LocationUriChangeService(new NetworkConfigUpdater(s.App)));
            await state.OnEntry(SyncTriggers.RestoreRequired, s.Sync);
            Assert.Equal(SyncTriggers.CancelOneTimeTask, await state.Execute());
            Assert.Equal("restored", await File.ReadAllTextAsync(Path.Combine(target, "r.txt")));
            Assert.Equal("sub", await File.ReadAllTextAsync(Path.Combine(target, "Sub", "s.txt")));
            Assert.False(s.App.ClientStatus.SysTrayNotifications.Any(n => n == SysTrayToastNotification.RestoreError));
            // The restore's queued downloads reach the toolbar's totals.
            await TestSessions.WaitFor(() => s.Sync.SyncProgress.TotalTransfers == 2);

            Directory.Delete(target, true);
            var device = new DeviceViewModel { Name = other, DeviceName = "Other PC" };
            var (status, completed, failed) = await new DownloadRepoService(s.Sync, resolver).DownloadAllContentByRepository(device, new CancellationTokenSource());
            Assert.Equal((DownloadServiceStatus.Success, 2, 0), (status, completed, failed));
            Assert.Equal("restored", await File.ReadAllTextAsync(Path.Combine(target, "r.txt")));
            Assert.Equal("sub", await File.ReadAllTextAsync(Path.Combine(target, "Sub", "s.txt")));
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task TheFirstDeleteNoticeShowsForANewUserUntilAnswered()
        {
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IWindowViewManager, SyncServiceTests.WindowManagerDouble>());
            var s = await TestSessions.Start("delete-");
            var windows = Locator.Current.GetService<IWindowViewManager>();
            var service = new FirstDeleteDialogService(windows, s.Sync, InlineUiPlatform.Create());
            var shown = SyncServiceTests.WindowManagerDouble.Shown;
            lock (shown)
            {
                shown.Clear();
            }

            service.OnFileDelete("a.txt");
            Assert.Equal(new[] { "DisplayRootViewFor:" + nameof(FirstDeleteDialogTrashViewModel) }, shown);

            // "Got it" turns the notice off for good, also for the settings read again from the database.
            new FirstDeleteDialogTrashViewModel(s.Sync, windows).GotItCommand.Execute(null);
            Assert.False((await new UserSettings(new SettingsDbConnection()).LoadAsync(s.User)).ShowFileDeleteDialog);
            service.OnFileDelete("b.txt");
            Assert.Single(shown);
            s.Sync.Shutdown();
        }
    }
}
