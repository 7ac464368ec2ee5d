using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Policies;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Devices.CpuUsage;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The services around a sync session (onboarding picks, upload back-off, progress, pins, first-delete notice,
    /// shutdown) through the program's own per-user stack against the server stand-in.
    /// </summary>
    [Collection("Locator")]
    public class SyncServiceTests : IClassFixture<CloudServerFixture>
    {
        private readonly CloudServerFixture _server;

        public SyncServiceTests(CloudServerFixture server) => _server = server;

        /// <summary>Stands in for the WPF window manager (<see cref="IWindowViewManager"/>): keeps the view models asked for.</summary>
        public class WindowManagerDouble : HostDouble
        {
            public static readonly List<string> Shown = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                lock (Shown)
                {
                    Shown.Add(targetMethod.Name + ":" + string.Join(",", targetMethod.GetGenericArguments().Select(t => t.Name)));
                }
                return base.Invoke(targetMethod, args);
            }
        }

        private static readonly CancellationToken None = CancellationToken.None;

        private static IPlatform Platform => InlineUiPlatform.Create();

        /// <summary>Signs a new user in (<see cref="TestSessions.Start"/>) with the window manager as the host.</summary>
        private static Task<TestSession> StartSession(IVirtualFilesystem cloudFiles = null)
        {
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IWindowViewManager, WindowManagerDouble>());
            return TestSessions.Start("svc-", cloudFiles);
        }

        /// <summary>The first pass after sign-in, as <see cref="SetupSyncState"/> runs it.</summary>
        private static async Task<bool> RunSetupUploads(TestSession s)
        {
            var uploads = new SetupSync(s.Sync.ServerMetadata, s.Sync.ClientMetadata, s.Limiter, s.Sync.CloudFileVerifier,
                s.Sync.CreateSyncServiceFactory(), s.Sync.SyncProgressProxy.TransferProgressObserver, ClientInfo.Instance.BackupRepositoryName);
            await uploads.Execute(None);
            return uploads.IsUploadSyncPerformed;
        }

        private static List<string> QueuedUploads(TestSession s) =>
            s.Sync.ClientMetadata.GetAllChanges(ChangeType.ClientUpload).Select(c => c.ClientUpload.ClientPath).ToList();

        [Fact]
        public async Task InitialSyncUploadsOnlyTheFilesPickedDuringOnboarding()
        {
            var s = await StartSession();
            var folder = await TestSessions.AddBackupFolder(s, "Documents");
            var picked = Path.Combine(folder, "picked.txt");
            var other = Path.Combine(folder, "other.txt");
            await File.WriteAllTextAsync(picked, "picked");
            await File.WriteAllTextAsync(other, "other");
            var backupParams = new BackupCustomizationParams { FilesSelectedForBackup = { new FileDropped(picked, FileAttributes.Normal) } };
            Locator.CurrentMutable.RegisterConstant(backupParams);
            Assert.True(s.App.UserSettings.IsInitialSync);

            await new Watchdog(s.Sync).Setup();
            Assert.Equal(new[] { picked }, QueuedUploads(s));
            Assert.Empty(backupParams.FilesSelectedForBackup);
            Assert.True(await RunSetupUploads(s));
            using (var content = await s.Sync.Client.DownloadFile(ClientInfo.Instance.BackupRepositoryName, "/Documents/picked.txt", None))
            {
                Assert.Equal("picked", await new StreamReader(content).ReadToEndAsync());
            }

            // Once the first sync is done, the roots are polled in full.
            s.App.UserSettings.LastSynced = DateTime.Now;
            await new Watchdog(s.Sync).PollExisting(SyncingPhases.CheckFileUpdates);
            Assert.Contains(other, QueuedUploads(s));
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task AServerRetryAfterHoldsUploadsBackUntilTheDelayIsCleared()
        {
            var s = await StartSession();
            var folder = await TestSessions.AddBackupFolder(s, "Documents");
            await File.WriteAllTextAsync(Path.Combine(folder, "a.txt"), "one");
            await s.Sync.ClientMetadata.PollExisting(new List<string> { folder }, None);

            // A server that is busy: every call answers 503 with Retry-After.
            var requests = 0;
            var busy = WebApplication.CreateBuilder(new[] { "--urls", "http://127.0.0.1:0" }).Build();
            busy.Run(context =>
            {
                Interlocked.Increment(ref requests);
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                context.Response.Headers.RetryAfter = "600";
                return Task.CompletedTask;
            });
            await busy.StartAsync();
            var delayer = new UploadDelayer(s.App);
            Locator.CurrentMutable.RegisterConstant<IUploadDelayer>(delayer);
            try
            {
                s.Sync.Client.Init(busy.Urls.First(), s.Config.Config.DvEndpointPrefix, s.App.AuthenticatedSession, ClientInfo.Instance.DefaultRequestHeaders);
                Assert.False(await RunSetupUploads(s));
                Assert.False(delayer.IsUploadAllowed);
                var asked = requests;
                Assert.False(await RunSetupUploads(s));
                Assert.Equal(asked, requests);

                s.Sync.Client.Init(s.Config.Carriers.ServiceUrl, s.Config.Config.DvEndpointPrefix, s.App.AuthenticatedSession, ClientInfo.Instance.DefaultRequestHeaders);
                delayer.Cleanup();
                Assert.True(await RunSetupUploads(s));
            }
            finally
            {
                Locator.CurrentMutable.UnregisterCurrent(typeof(IUploadDelayer));
                await busy.StopAsync();
                s.Sync.Shutdown();
            }
        }

        [Fact]
        public async Task ProgressTotalsGrowWithTheQueueAndUploadsAreReported()
        {
            var s = await StartSession();
            var progress = (SyncProgressService)s.Sync.SyncProgress;
            var observer = s.Sync.SyncProgressProxy.SyncProgressObserver;
            var files = new List<string> { "/x/a", "/x/b" };
            observer.OnNext(new SyncProgressBase(files, new Dictionary<string, long> { ["/x/a"] = 300, ["/x/b"] = 200 }, 2, 500, 0, 0, 2));
            await TestSessions.WaitFor(() => progress.TotalTransfers == 2 && progress.TotalTransfersBytes == 500);
            Assert.Equal(500, s.Sync.SyncProgressProxy.GetSyncProgress().QueuedUploadBytes);

            observer.OnNext(new SyncProgressBase(files.Take(1).ToList(), new Dictionary<string, long> { ["/x/a"] = 300 }, 1, 300, 0, 0, 1));
            await Task.Delay(1500);
            Assert.Equal((2, 500L), (progress.TotalTransfers, progress.TotalTransfersBytes));
            Assert.Equal(0, progress.CurrentProgress);

            // A pass reports each upload it makes.
            var folder = await TestSessions.AddBackupFolder(s, "Documents");
            var file = Path.Combine(folder, "a.txt");
            await File.WriteAllTextAsync(file, "one");
            await s.Sync.ClientMetadata.PollExisting(new List<string> { folder }, None);
            Assert.True(await RunSetupUploads(s));
            var transfer = Assert.Single(s.Sync.SyncProgressProxy.GetAllTransfers());
            Assert.Equal((file, true, false, 3L), (transfer.FullPath, transfer.IsUpload, transfer.InProgress, transfer.TransferPosition));
            await TestSessions.WaitFor(() => progress.SyncingPhase == SyncingPhases.UploadStarted);
            s.Sync.Shutdown();
        }


        [Fact]
        public async Task PinRefreshFromTheServerAndPinnedHostsAcceptOnlyTheirKey()
        {
            var s = await StartSession();
            var updater = new NetworkConfigUpdater(s.App);
            await updater.Execute();
            await updater.UpdateKeyPinsAsync(None);
            Assert.False(s.App.KeyPinningValidator.HasSecureDomainsAvailable);

            using var key = RSA.Create(2048);
            using var pinned = new CertificateRequest("CN=pinned.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            using var otherKey = RSA.Create(2048);
            using var other = new CertificateRequest("CN=pinned.example", otherKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            var pin = CertificateHashBuilder.BuildHashForPublicKey(SHA256.Create(), pinned);
            var validator = KeyPinningValidator.From(new KeyPinning
            {
                MaxAge = 3600,
                Pins = new[] { new KeyPinning.KeyPin { Domain = "pinned.example", Value = pin } }
            });
            try
            {
                Assert.True(validator.HasSecureDomainsAvailable);
                Assert.True(validator.Valid("pinned.example", pinned, SslPolicyErrors.None));
                Assert.False(validator.Valid("pinned.example", other, SslPolicyErrors.None));
                Assert.False(validator.Valid("pinned.example", pinned, SslPolicyErrors.RemoteCertificateChainErrors));

                // The pins outlive the process in the cache, until they expire.
                validator.ToCache();
                Assert.True(KeyPinningValidator.FromCache().Valid("pinned.example", pinned, SslPolicyErrors.None));
                KeyPinningValidator.From(new KeyPinning
                {
                    MaxAge = 0,
                    Pins = new[] { new KeyPinning.KeyPin { Domain = "pinned.example", Value = pin } }
                }).ToCache();
                Assert.False(KeyPinningValidator.FromCache().HasSecureDomainsAvailable);
            }
            finally
            {
                KeyPinningValidator.From(null).ToCache();
                s.Sync.Shutdown();
            }
        }

        [Fact]
        public async Task AnAccountMovedToAnotherRegionRepointsTheLocalConfigAndAFailedMoveIsReported()
        {
            var s = await StartSession();
            var localSettings = Path.Combine(CrossSolutionSettings.AppDataPath, "NetworkConfig.LocalSettings.json");
            var before = File.Exists(localSettings) ? await File.ReadAllTextAsync(localSettings) : null;
            var service = new LocationUriChangeService(new NetworkConfigUpdater(s.App));
            try
            {
                Assert.True(await service.UpdateLocationUriChange(_server.BaseUrl));
                Assert.StartsWith(_server.BaseUrl, NetworkConfig.LocalSncUrl);
                Assert.StartsWith(_server.BaseUrl, s.Config.Carriers.ServiceUrl);

                Assert.False(await service.UpdateLocationUriChange("http://127.0.0.1:1"));
                Assert.StartsWith("http://127.0.0.1:1/", NetworkConfig.LocalSncUrl);
            }
            finally
            {
                if (before == null)
                {
                    File.Delete(localSettings);
                }
                else
                {
                    await File.WriteAllTextAsync(localSettings, before);
                }
                s.Sync.Shutdown();
            }
        }

        /// <summary>Stands in for the Cloud Files layer (<see cref="IVirtualFilesystem"/>): keeps the calls it gets.</summary>
        public class CloudFilesDouble : HostDouble
        {
            public readonly List<string> Dehydrated = new List<string>();
            public readonly List<string> Calls = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                lock (Calls)
                {
                    Calls.Add(targetMethod.Name + "(" + string.Join(",", args ?? Array.Empty<object>()) + ")");
                }
                if (targetMethod.Name == nameof(IVirtualFilesystem.Initialize))
                {
                    return true;
                }
                if (targetMethod.Name == nameof(IVirtualFilesystem.TryDehydrate))
                {
                    lock (Dehydrated)
                    {
                        Dehydrated.Add((string)args[0]);
                    }
                    return true;
                }
                return base.Invoke(targetMethod, args);
            }
        }

        [Fact]
        public async Task FreeUpSpaceReleasesIdleHydratedFilesOnStartAndMarksUnmappedItemsAsErrors()
        {
            var s = await StartSession();
            var backup = ClientInfo.Instance.BackupRepositoryName;
            var folder = await TestSessions.AddBackupFolder(s, "Documents");
            var idle = Path.Combine(folder, "idle.txt");
            var used = Path.Combine(folder, "used.txt");
            foreach (var path in new[] { idle, used })
            {
                await File.WriteAllTextAsync(path, "content");
            }
            await s.Sync.ClientMetadata.PollExisting(new List<string> { folder }, None);
            Assert.True(await RunSetupUploads(s));
            File.SetLastAccessTime(idle, DateTime.Now.AddDays(-1));
            File.SetLastWriteTime(idle, DateTime.Now.AddDays(-1));
            await s.Sync.ServerMetadata.SynchronizeRepositoriesMetadata(await s.Sync.ServerMetadata.GetRepositoriesFromServer(None), None);
            foreach (var command in await s.Sync.ServerMetadata.GetDescendantCommandRecordsByRepositoryPath(backup, "/Documents"))
            {
                await s.Sync.ServerMetadata.SetStoreFileState(command, FileState.Hydrated);
            }
            Assert.Equal(2, (await s.Sync.ServerMetadata.GetStoredItemByFileState(FileState.Hydrated)).Count);
            var cached = Path.Combine(s.App.ClientInfo.CachePath, "stale-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(s.App.ClientInfo.CachePath);
            await File.WriteAllTextAsync(cached, "cached");

            var cloudFiles = DispatchProxy.Create<IVirtualFilesystem, CloudFilesDouble>();
            var dehydrated = ((CloudFilesDouble)(object)cloudFiles).Dehydrated;
            var service = new DehydrationService(s.Sync, cloudFiles, new AppSettings());
            service.Start();
            try
            {
                await TestSessions.WaitFor(() => { lock (dehydrated) { return dehydrated.Count > 0; } });
                Assert.Equal(new[] { idle }, dehydrated);
                await TestSessions.WaitFor(() => s.Sync.ServerMetadata.GetStoredItem(backup, "/Documents/idle.txt").Result.Item2.FileState == FileState.Dehydrated);
                Assert.EndsWith("used.txt", Assert.Single(await s.Sync.ServerMetadata.GetStoredItemByFileState(FileState.Hydrated)).ServerPath);
                Assert.False(File.Exists(cached));

                var unmapped = new Command { ServerPath = "/Nowhere/x.txt", ItemUniqueId = (await s.Sync.ServerMetadata.GetStoredItemByFileState(FileState.Hydrated)).Single().ItemUniqueId };
                await service.Dehydrate(unmapped);
                Assert.Equal(FileState.Error, unmapped.FileState);
                Assert.Single(dehydrated);
            }
            finally
            {
                service.Shutdown();
                s.Sync.Shutdown();
            }
        }

        [Fact]
        public async Task ChoosingAFolderToBackUpAddsARootAndSubscribesItsCheckedFolders()
        {
            var cloudFiles = DispatchProxy.Create<IVirtualFilesystem, CloudFilesDouble>();
            var calls = ((CloudFilesDouble)(object)cloudFiles).Calls;
            var s = await StartSession(cloudFiles);
            var backup = ClientInfo.Instance.BackupRepositoryName;
            var folder = Path.Combine(s.Root, "Pictures");
            Directory.CreateDirectory(Path.Combine(folder, "Trips"));
            var directory = new RootDirectoryViewModel(new SyncRootRecord { Path = folder, RepositoryName = backup, Active = true },
                s.Sync.ServerMetadata.GetOrCreateRepositoryByName(backup), new Dictionary<string, bool>());
            directory.SetIsChecked(true);
            directory.LoadFirstLevelDescendants(true);
            lock (calls)
            {
                calls.Clear();
            }

            // What SaveAsync does for an added folder (the folder screen itself is driven in AddDeviceTests).
            var selectiveSync = new SelectiveSync(s.Sync);
            await selectiveSync.LoadIncludedPathCache();
            var added = await s.Sync.ClientMetadata.AddSyncRoot(directory.ToSyncRoot(), "DESKTOP", directory.Selections);
            await selectiveSync.UpdatePath(added, directory);
            selectiveSync.ClearIncludedPathCache();

            var root = Assert.Single(s.Sync.ClientMetadata.GetSyncRoots(), r => r.Path == folder);
            Assert.Equal(backup, root.RepositoryName);
            Assert.Equal(new[]
            {
                "Initialize(" + folder + ",True)",
                "Start()",
                "IncludeExcludeFolder(" + folder + ",Subscribe)",
                "IncludeExcludeFolder(" + Path.Combine(folder, "Trips") + ",Subscribe)"
            }, calls);
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task FirstDeleteNoticeShowsTheDialogOfTheArchiveChoiceWhileEnabled()
        {
            var s = await StartSession();
            var service = new FirstDeleteDialogService(Locator.Current.GetService<IWindowViewManager>(), s.Sync, Platform);
            var settings = s.App.UserSettings;
            lock (WindowManagerDouble.Shown)
            {
                WindowManagerDouble.Shown.Clear();
            }

            // A delete in a watched backup folder reaches the notice the way the program joins them.
            Locator.CurrentMutable.RegisterConstant<Abstractions.UserInteraction.IFirstDeleteDialogService>(service);
            var folder = Path.Combine(s.Root, "deletes");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            var watcher = new FileDropWatcher();
            watcher.Watch(folder);
            watcher.Start();
            settings.ArchiveFileOnLocalDelete = true;
            File.Delete(Path.Combine(folder, "a.txt"));
            for (var i = 0; i < 100 && WindowManagerDouble.Shown.Count == 0; i++)
            {
                await Task.Delay(50);
            }
            watcher.Stop();
            settings.ArchiveFileOnLocalDelete = false;
            service.OnFileDelete("b.txt");
            settings.ShowFileDeleteDialog = false;
            service.OnFileDelete("c.txt");
            Assert.Equal(new[]
            {
                "DisplayRootViewFor:" + nameof(FirstDeleteDialogArchiveViewModel),
                "DisplayRootViewFor:" + nameof(FirstDeleteDialogTrashViewModel)
            }, WindowManagerDouble.Shown);
            s.Sync.Shutdown();
        }

        private static SyncShutdownState ShutdownState(TestSession s)
        {
            var plans = new StoragePlansProvider(s.App, Locator.Current.GetService<IWindowViewManager>(), null, new AppSettings(), null, null, Platform);
            return new SyncShutdownState(new DehydrationService(s.Sync, s.Sync.VirtualFilesystem, new AppSettings()),
                new HydrationService(s.Sync, s.Sync.VirtualFilesystem), plans,
                new RecentFileListService(s.App, s.Sync, s.Sync.SyncProgress, new UploadDelayer(s.App)), Platform);
        }

        [Fact]
        public async Task SignOutAndQuitStopSyncAndLeaveForTheirPages()
        {
            var quit = await StartSession();
            quit.App.ClientStatus.VfsInitialized = true;
            var state = ShutdownState(quit);
            await state.OnEntry(SyncTriggers.Exit, quit.Sync);
            Assert.Equal(SyncTriggers.QuitApplication, await state.Execute());
            Assert.False(quit.App.ClientStatus.VfsInitialized);
            Assert.NotNull(quit.App.UserSettings.DevicesFolderPath);

            var signOut = await StartSession();
            state = ShutdownState(signOut);
            await state.OnEntry(SyncTriggers.LogOut, signOut.Sync);
            Assert.Equal(SyncTriggers.ShowLoginPage, await state.Execute());
            Assert.Null(signOut.App.UserSettings.DevicesFolderPath);
            Assert.False(signOut.Sync.Watcher.IsActive);
        }
    }
}
