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
using Welletec.Cloud.UI.Devices.CpuUsage;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The sync jobs through the program's own per-user stack (<see cref="SyncDataContext.Initialize"/>) against the
    /// server stand-in: a signed-in user, the network config from the server, and folders under the test root.
    /// </summary>
    [Collection("Locator")]
    public class SyncJobTests : IClassFixture<CloudServerFixture>
    {
        /// <summary>
        /// Stands in for the metrics intake (<see cref="IMetricsEventManager"/>): keeps the events raised; every event
        /// started is an empty one.
        /// </summary>
        public class MetricsDouble : HostDouble
        {
            public static readonly List<MetricsEvent> Raised = new List<MetricsEvent>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                lock (Raised)
                {
                    Raised.AddRange(args.OfType<MetricsEvent>());
                }
                return targetMethod.ReturnType == typeof(IMetricsEventInfo) ? Create<IMetricsEventInfo>() : base.Invoke(targetMethod, args);
            }
        }

        /// <summary>Stands in for the Windows path mapping: a server root folder maps below the test's folder.</summary>
        private sealed class PathResolverDouble : IPathResolver
        {
            private readonly string _root;

            public PathResolverDouble(string root) => _root = root;

            public string MapServerToLocalPath(string serverPath) => Path.Combine(_root, serverPath.Trim('/').Replace('/', Path.DirectorySeparatorChar));
        }

        private static readonly CancellationToken None = CancellationToken.None;

        private static Task<TestSession> StartSession() => TestSessions.Start("sync-");

        /// <summary>One pass as the syncing state runs it: poll the backup roots, then the sync engine.</summary>
        private static async Task<bool> RunPass(TestSession s)
        {
            await s.Sync.ClientMetadata.PollExisting(s.Sync.ClientMetadata.GetSyncRoots().Select(r => r.Path).ToList(), None);
            var sync = new Sync(s.Sync.CreateSyncServiceFactory(), s.Sync.ServerMetadata, s.Sync.ClientMetadata, s.Sync.VirtualFilesystem,
                ClientInfo.Instance.BackupRepositoryName, s.Sync.CloudFileVerifier, s.Limiter, s.Sync.SyncProgressProxy.TransferProgressObserver, false);
            await sync.Execute(None);
            return sync.IsUploadSyncPerformed;
        }

        private static Change Upload(string path, long size) =>
            new Change { Type = ChangeType.ClientUpload, ClientUpload = new ClientUpload { ClientPath = path, FileSize = size } };

        [Fact]
        public async Task SyncPassUploadsNewAndChangedFilesAndListsThemInRecentFiles()
        {
            var s = await StartSession();
            var backup = ClientInfo.Instance.BackupRepositoryName;
            var folder = await TestSessions.AddBackupFolder(s, "Documents");
            var file = Path.Combine(folder, "a.txt");
            await File.WriteAllTextAsync(file, "one");

            Assert.True(await RunPass(s));
            var recent = await new FinalizedItems(s.Sync).GetAll(30);
            Assert.Equal(file, Assert.Single(recent).Path);
            var recentFiles = new RecentFileListService(s.App, s.Sync, s.Sync.SyncProgress, new UploadDelayer(s.App));
            await recentFiles.LoadUploadedFiles();
            Assert.Equal(file, Assert.Single(recentFiles.UploadCollection).FullPath);
            Assert.False(await RunPass(s));

            await File.WriteAllTextAsync(file, "changed");
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            Assert.True(await RunPass(s));
            using var content = await s.Sync.Client.DownloadFile(backup, "/Documents/a.txt", None);
            Assert.Equal("changed", await new StreamReader(content).ReadToEndAsync());
            Assert.Equal(7, Assert.Single(await new FinalizedItems(s.Sync).GetAll(30)).Size);
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task RestoreStateBringsAnotherDevicesFilesDownAndRemovesItsRestoreRoots()
        {
            var s = await StartSession();
            var other = "OTHER-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await s.Sync.Client.CreateRepository(other, new Dictionary<string, string> { ["deviceType"] = "DESKTOP" }, None);
            await s.Sync.Client.CreateFolder(other, null, "Docs", "/", new Dictionary<string, string> { ["Is-Root-Backup-Folder"] = "true" });
            await s.Sync.Client.UploadFile(other, null, "/Docs/r.txt", new MemoryStream("restored"u8.ToArray()), None);
            ((OnBoardingDetails)TestSessions.Internal(s.App, "OnBoardingDetails")).RestoreRepositoryName = other;
            var target = Path.Combine(s.Root, "restore");
            var state = new RestoreState(new PathResolverDouble(target), new UserInfoTask(s.Sync),
                new LocationUriChangeService(new NetworkConfigUpdater(s.App)));
            await state.OnEntry(SyncTriggers.RestoreRequired, s.Sync);

            Assert.Equal(SyncTriggers.CancelOneTimeTask, await state.Execute());
            Assert.Equal("restored", await File.ReadAllTextAsync(Path.Combine(target, "Docs", "r.txt")));
            Assert.Empty(s.Sync.ClientMetadata.GetSyncRootsByRepository(other));
            Assert.Equal(other, s.App.ClientStatus.RestoreResult.RepositoryName);
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task SettingsDatabaseKeepsValuesPerUserAcrossLoads()
        {
            var user = "settings-" + Guid.NewGuid().ToString("N");
            var settings = await new UserSettings(new SettingsDbConnection()).LoadAsync(user);
            settings.DevicesFolderPath = "/home/u/Devices";
            settings.OnBoardingStatus = OnBoardingStatus.Complete;
            settings.UploadedBytesToday = 42;

            var reloaded = await new UserSettings(new SettingsDbConnection()).LoadAsync(user);
            Assert.Equal("/home/u/Devices", reloaded.DevicesFolderPath);
            Assert.Equal(OnBoardingStatus.Complete, reloaded.OnBoardingStatus);
            Assert.Equal(42, reloaded.UploadedBytesToday);
            Assert.NotEqual(default, reloaded.OnBoardingSetupDate);
            var other = await new UserSettings(new SettingsDbConnection()).LoadAsync(user + "-b");
            Assert.Null(other.DevicesFolderPath);
        }

        [Fact]
        public async Task BacktrackEntersTriggersWaitsAndLeavesAndReportsAFailedJob()
        {
            var s = await StartSession();
            var backup = ClientInfo.Instance.BackupRepositoryName;
            var folder = await TestSessions.AddBackupFolder(s, "Documents");
            await File.WriteAllTextAsync(Path.Combine(folder, "a.txt"), "one");
            await RunPass(s);
            var service = new BacktrackService(s.App.AppStatus, s.Sync.Client, s.App.UserSettings, null, new DeviceStorageCalculator(s.Sync));

            var token = s.App.LogInCancellationToken;
            Assert.True(await service.EnterBacktrackState());
            Assert.Equal(BacktrackMode.Running, s.App.AppStatus.BacktrackMode);
            Assert.True(token.IsCancellationRequested);
            var jobId = await service.TriggerBacktrack(backup, DateTime.Today.AddDays(-1));
            Assert.Equal(jobId, s.App.UserSettings.LastBacktrackJobId);
            Assert.True(await service.WaitForCompletion(backup, jobId));
            Assert.Equal(string.Empty, s.App.UserSettings.LastBacktrackJobId);
            Assert.True(await service.LeaveBacktrackState());
            Assert.Equal(BacktrackMode.Leaving, s.App.AppStatus.BacktrackMode);

            s.App.UserSettings.LastBacktrackJobId = "missing";
            Assert.False(await service.WaitForCompletion(backup, "missing"));
            Assert.Equal("missing", s.App.UserSettings.LastBacktrackJobId);
            await Assert.ThrowsAnyAsync<Exception>(() => service.TriggerBacktrack("NO-SUCH-REPO", DateTime.Today));
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task DownloadAllCopiesADevicesFilesAndReportsCancelAndEarlyFailure()
        {
            var s = await StartSession();
            var other = "OTHER-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await s.Sync.Client.CreateRepository(other, new Dictionary<string, string> { ["deviceType"] = "DESKTOP" }, None);
            await s.Sync.Client.CreateFolder(other, null, "Pics", "/", new Dictionary<string, string> { ["Is-Root-Backup-Folder"] = "true" });
            await s.Sync.Client.UploadFile(other, null, "/Pics/p.txt", new MemoryStream("pixels"u8.ToArray()), None);
            await s.Sync.ServerMetadata.SynchronizeRepositoriesMetadata(await s.Sync.ServerMetadata.GetRepositoriesFromServer(None), None);
            var target = Path.Combine(s.Root, "downloads");
            var service = new DownloadRepoService(s.Sync, new PathResolverDouble(target));
            var device = new DeviceViewModel { Name = other, DeviceName = "Other PC" };

            var (status, completed, failed) = await service.DownloadAllContentByRepository(device, new CancellationTokenSource());
            Assert.Equal((DownloadServiceStatus.Success, 1, 0), (status, completed, failed));
            Assert.Equal("pixels", await File.ReadAllTextAsync(Path.Combine(target, "Pics", "p.txt")));

            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            Assert.Equal(DownloadServiceStatus.Cancelled, (await service.DownloadAllContentByRepository(device, cancelled)).status);

            var unknown = new DeviceViewModel { Name = "NO-SUCH-REPO" };
            Assert.Equal(DownloadServiceStatus.Failed, (await service.DownloadAllContentByRepository(unknown, new CancellationTokenSource())).status);
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task UploadLimitsStopAtTheDailyLimitAndResetOnANewDayAndMonth()
        {
            var s = await StartSession();
            var settings = s.App.UserSettings;
            var config = s.Config.Config;
            (config.DailyUploadWarningLimit, config.DailyUploadLimit) = (50, 100);
            (config.MonthlyUploadWarningLimit, config.MonthlyUploadLimit) = (500, 1000);
            settings.LastSynced = DateTime.Now;
            settings.OnBoardingStatus = OnBoardingStatus.Complete;
            settings.OnBoardingSetupDate = DateTime.UtcNow.AddDays(-9);
            s.Limiter.Init();
            Assert.True(s.Enforcer.EnforceUploadLimits());

            s.Limiter.UploadedBytes(60);
            Assert.True(s.App.ClientStatus.SysTrayNotifications.Any(n => n == SysTrayToastNotification.DailyUploadLimitWarning));
            Assert.True(s.Limiter.IsUploadAllowed);
            Assert.False(s.Limiter.CanUpload(Upload(Path.Combine(s.Root, "big.bin"), 50)));
            Assert.False(s.Limiter.IsUploadAllowed);
            Assert.True(s.App.ClientStatus.SysTrayNotifications.Any(n => n == SysTrayToastNotification.DailyUploadLimitBreached));
            Assert.Contains(MetricsEvent.DailyUploadLimitAlert, MetricsDouble.Raised);

            // The program last ran in an earlier month, not on the 1st: both counters start again.
            settings.UpstreamLimitDate = DateTime.Now.AddMonths(-1).AddDays(1 - DateTime.Now.Day).AddDays(5);
            s.Limiter.Reset();
            Assert.Equal((0L, 0L), (settings.UploadedBytesToday, settings.UploadedBytesMonth));
            Assert.True(s.Limiter.IsUploadAllowed);
            Assert.False(s.App.ClientStatus.SysTrayNotifications.Any(n => n == SysTrayToastNotification.DailyUploadLimitBreached));

            // A new day within the same month keeps the month's bytes.
            s.Limiter.UploadedBytes(30);
            settings.UpstreamLimitDate = DateTime.Now.Day > 1 ? DateTime.Now.AddDays(-1) : DateTime.Now.AddDays(-1).AddMonths(1);
            s.Limiter.Reset();
            Assert.Equal((0L, 30L), (settings.UploadedBytesToday, settings.UploadedBytesMonth));
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task ParkingOnAFullCloudLeavesAtOnceWithAFreshToken()
        {
            var s = await StartSession();
            var folder = await TestSessions.AddBackupFolder(s, "Documents");
            using (var http = new System.Net.Http.HttpClient())
            using (var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Put, s.Config.Carriers.NabUrl + "/plans")
                   { Content = new System.Net.Http.StringContent("{\"planCode\":\"CONTACTS\"}", System.Text.Encoding.UTF8, "application/json") })
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", s.Authenticated.AuthenticationToken);
                (await http.SendAsync(request)).EnsureSuccessStatusCode();
            }
            await File.WriteAllBytesAsync(Path.Combine(folder, "a.txt"), new byte[10]);
            s.App.ClientStatus.LastError = await Assert.ThrowsAsync<ServiceException>(() => RunPass(s));
            var appSettings = new AppSettings();
            var state = new ParkedState(InlineUiPlatform.Create(), s.Limiter, appSettings,
                new RecentFileListService(s.App, s.Sync, s.Sync.SyncProgress, new UploadDelayer(s.App)));
            await state.OnEntry(SyncTriggers.Failed, s.Sync);

            Assert.Equal(SyncTriggers.ServerError, await state.Execute());
            Assert.Equal(SyncError.CloudFull, s.App.ClientStatus.SyncStateError);
            Assert.False(s.App.LogInCancellationToken.IsCancellationRequested);
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task SpaceLimiterSkipsTooLargeFilesAndRefusesWhenTheCloudIsFull()
        {
            var s = await StartSession();
            s.Config.Config.MaxUploadSize = 100;
            var limiter = new UpstreamLimiter(s.Limits, new UpstreamSpaceLimiter(s.App, s.Sync, s.App.ClientStatus), s.Enforcer, s.Sync);
            s.App.ClientStatus.UserInfo.AllowedSpace = 1000;
            s.App.ClientStatus.UserInfo.TotalUsedSpace = 950;

            Assert.True(limiter.CanUpload(Upload("/x/small.bin", 40)));
            Assert.False(limiter.CanUpload(Upload("/x/large.bin", 101)));
            var error = await Assert.ThrowsAsync<ServiceException>(() => Task.FromResult(limiter.CanUpload(Upload("/x/fill.bin", 50))));
            Assert.Equal(ServiceErrorType.AccountOutOfStorageSpace, error.ServiceError.ErrorType);
            s.Sync.Shutdown();
        }
    }
}
