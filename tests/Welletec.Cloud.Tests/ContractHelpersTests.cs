using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Settings;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The rules of the shared helpers, reached through the program classes that use them. In the
    /// "Locator" collection: these read the shared settings store and ReactiveUI's services, which
    /// other test classes replace.
    /// </summary>
    [Collection("Locator")]
    public class ContractHelpersTests
    {
        [Fact]
        public async Task SettingsOfAnEarlierVersionAreFoundUnderTheEncodedUserIdAndMovedToTheDatabase()
        {
            // "legacy-user@example.com" rot13'd, Base64-encoded, rot13'd again, '=' replaced by 'x'.
            const string storeName = "rKW0oaOfYJuzpzINpzghrzA5pv5jLabx";
            CrossSettings.Current.AddOrUpdateValue(storeName + ".OnBoardingStatus", (int)OnBoardingStatus.Complete);
            CrossSettings.Current.AddOrUpdateValue(storeName + ".DevicesFolderPath", "/home/legacy/Devices");

            var userId = "migrated-" + Guid.NewGuid().ToString("N");
            using var connection = new SettingsDbConnection();
            await new MigrateSettingsToDBService(connection).MigrateUserSettings("legacy-user@example.com", userId);

            var rows = await connection.SetUserId(userId).GetSettingsDbProvider().UserSettings.AsQuery().ToListAsync();
            Assert.Equal("/home/legacy/Devices", Assert.Single(rows).DevicesFolderPath);
        }

        [Fact]
        public void OnlyAFinishedOrSkippedSetUpStampsTheSetUpDate()
        {
            var settings = new UserSettings(null);

            settings.OnBoardingStatus = OnBoardingStatus.NotStarted;
            Assert.Equal(DateTime.MinValue, settings.OnBoardingSetupDate);

            settings.OnBoardingStatus = OnBoardingStatus.Skipped;
            Assert.NotEqual(DateTime.MinValue, settings.OnBoardingSetupDate);
        }

        [Fact]
        public void ToastNotificationsAreSavedByIdAndUnreadableSettingsLeaveThemOut()
        {
            var settings = new UserSettings(null);
            var first = new SysTrayNotifications(settings);
            first.ShowAndSave(SysTrayToastNotification.UnArchiveError);
            first.Show(SysTrayToastNotification.SyncPaused);
            first.Dismiss(SysTrayToastNotification.SyncPaused);
            Assert.Equal("[11]", settings.CurrentToastNotifications);
            Assert.Equal("[3]", settings.DismissedToastNotifications);

            var restored = new SysTrayNotifications(settings);
            restored.Load();
            Assert.True(restored.Any(n => n == SysTrayToastNotification.UnArchiveError && !n.IsDismissed));
            Assert.True(restored.Any(n => n == SysTrayToastNotification.SyncPaused && n.IsDismissed));

            // With nothing dismissed, the saved notification still comes back.
            var undismissed = new UserSettings(null);
            new SysTrayNotifications(undismissed).ShowAndSave(SysTrayToastNotification.UnArchiveError);
            var reloaded = new SysTrayNotifications(undismissed);
            reloaded.Load();
            Assert.True(reloaded.Any(n => n == SysTrayToastNotification.UnArchiveError));

            settings.CurrentToastNotifications = "not json";
            var fallback = new SysTrayNotifications(settings);
            fallback.Load();
            Assert.False(fallback.Any(n => n == SysTrayToastNotification.UnArchiveError));
            Assert.True(fallback.Any(n => n == SysTrayToastNotification.SyncPaused && n.IsDismissed));
        }

        [Fact]
        public void APathAddedByManyThreadsAtOnceIsNewToOneOfThemAndRemovedOnce()
        {
            int Count(Func<bool> call)
            {
                var start = new Barrier(4);
                var results = new System.Collections.Concurrent.ConcurrentBag<bool>();
                var threads = Enumerable.Range(0, 4).Select(_ => new Thread(() => { start.SignalAndWait(); results.Add(call()); })).ToList();
                threads.ForEach(t => t.Start());
                threads.ForEach(t => t.Join());
                return results.Count(done => done);
            }

            for (var round = 0; round < 300; round++)
            {
                var path = "/devices/pc-" + Guid.NewGuid().ToString("N");
                Assert.Equal(1, Count(() => VirtualizationPathCache.AddToCache(path)));
                Assert.Equal(1, Count(() => VirtualizationPathCache.RemoveFromCache(path)));
            }
        }

        [Fact]
        public void StorageBarMarksOnlyAFullAccountAsOverage()
        {
            using var full = new StorageViewModel { TotalStorage = 100, RequiredStorage = 10, UsedStorage = 100 };
            Assert.Equal(StorageBarState.Error, full.BarState);
            Assert.True(full.BarState.IsOverrage);
            Assert.False(full.IsEnoughSpace);

            using var shortOfSpace = new StorageViewModel { TotalStorage = 100, RequiredStorage = 10, UsedStorage = 95 };
            Assert.Equal(StorageBarState.Error, shortOfSpace.BarState);
            Assert.False(shortOfSpace.BarState.IsOverrage);

            shortOfSpace.IsCalculating = true;
            shortOfSpace.HasUnlimitedStorage = true;
            Assert.Equal(StorageBarState.UnlimitedAndCalculating, shortOfSpace.BarState);
            Assert.True(shortOfSpace.IsEnoughSpace);
        }

        [Fact]
        public async Task RequiredStorageLeavesOutTheDeselectedFolders()
        {
            var root = Path.Combine(TestEnvironment.Root, "required-storage-" + Guid.NewGuid().ToString("N"));
            var excluded = Path.Combine(root, "a", "b");
            Directory.CreateDirectory(excluded);
            File.WriteAllText(Path.Combine(root, "a", "one.txt"), "123");
            File.WriteAllText(Path.Combine(excluded, "two.txt"), "12345");

            var all = new RootDirectoryViewModel(new SyncRootRecord { Path = root, RepositoryName = "device" }, new Repository { Name = "device" }, new Dictionary<string, bool>());
            var partial = new RootDirectoryViewModel(new SyncRootRecord { Path = root, RepositoryName = "device", IsPartiallySelected = true },
                new Repository { Name = "device" }, new Dictionary<string, bool> { { excluded, true } });

            Assert.Equal(8, (await all.GetRequiredStorageAsync()).Sum(f => f.FileSize));
            Assert.Equal(3, (await partial.GetRequiredStorageAsync()).Sum(f => f.FileSize));
        }

        [Fact]
        public async Task AWaiterThatGivesUpLeavesTheLicenceChoiceOpenForTheOthers()
        {
            var interactions = new UserInteractions();
            using var cancellation = new CancellationTokenSource();
            var givesUp = interactions.GetLicenseAgreementAwaiter(cancellation.Token);
            var waits = interactions.GetLicenseAgreementAwaiter();

            cancellation.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => givesUp);
            Assert.False(waits.IsCompleted);

            interactions.SetLicenseAgreementComplete(true);
            Assert.True(await waits);
        }
    }
}
