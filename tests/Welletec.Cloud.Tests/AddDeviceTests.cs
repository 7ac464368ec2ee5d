using System.Collections.Concurrent;
using System.Reactive.Linq;
using Caliburn.Micro;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.CrossCutting;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// A new user's onboarding through the program's own app and sync machines and screens, built by its container,
    /// against the server stand-in; only the hosts (windows, shell, Cloud Files, credentials) are doubles.
    /// </summary>
    [Collection("Locator")]
    public class AddDeviceTests : IClassFixture<CloudServerFixture>
    {
        private static T Get<T>() => Locator.Current.GetService<T>();

        [Fact]
        public async Task ANewUserAddsThisDeviceWithTwoFoldersAndTheFirstPassBacksThemUpUnderItsName()
        {
            var documents = ShellHost.PathOf(KnownFolder.Documents);
            var pictures = ShellHost.PathOf(KnownFolder.Pictures);
            Directory.CreateDirectory(Path.Combine(documents, "Letters"));
            Directory.CreateDirectory(pictures);
            await File.WriteAllTextAsync(Path.Combine(documents, "Letters", "a.txt"), "letter");
            await File.WriteAllTextAsync(Path.Combine(pictures, "p.jpg"), "picture");
            TestSessions.BuildContainer();
            Locator.CurrentMutable.RegisterConstant(InlineUiPlatform.Create());
            await Get<NetworkConfigUpdater>().Execute();
            var appStatus = Get<AppStatus>();
            var status = Get<ClientStatus>();
            var user = "new-" + Guid.NewGuid().ToString("N")[..8];
            var shown = new ConcurrentQueue<Type>();
            var signIn = Task.CompletedTask;
            WindowsDouble.Shown = method =>
            {
                var screen = method.IsGenericMethod ? method.GetGenericArguments().Last() : null;
                if (screen == typeof(SsoWebViewModel))
                {
                    signIn = TestSessions.SignInOn(Get<SsoWebViewModel>(), user);
                }
                else if (screen != null)
                {
                    shown.Enqueue(screen);
                }
            };
            var published = StateMachineTests.RecordAppStates(appStatus);
            var run = await StateMachineTests.StartApp();

            async Task<T> Screen<T>() where T : class
            {
                await TestSessions.WaitFor(() => shown.Contains(typeof(T)));
                var screen = Get<T>();
                await ((IActivate)screen).ActivateAsync(CancellationToken.None);
                return screen;
            }
            (await Screen<ContinueToDalradexViewModel>()).ContinueCommand.Execute().Subscribe();
            var email = await Screen<CaptureEmailViewModel>();
            email.DisplayMemberEmail = user + "@example.com";
            email.TextChangedCommand.Execute().Subscribe();
            if (email.IsNickNameVisible)
            {
                email.DisplayMemberNickname = "Sam";
                email.NicknameTextChangedCommand.Execute().Subscribe();
            }
            email.ContinueWithCapturedEmailCommand.Execute().Subscribe();
            (await Screen<AddDeviceViewModel>()).AddDeviceCommand.Execute().Subscribe();
            var name = await Screen<DeviceNameViewModel>();
            await TestSessions.WaitFor(() => name.DisplayDeviceName != null);
            name.DisplayDeviceName = "Study PC";
            name.SaveCommandAsync.Execute().Subscribe();
            var folders = await Screen<WhatToBackupViewModel>();
            await TestSessions.WaitFor(() => folders.BackUpCommandAsync != null);
            await folders.OnLoadedAsync();
            foreach (var folder in folders.Files.Where(f => f.Path == documents || f.Path == pictures))
            {
                folder.SetIsChecked(true);
                folders.OnTreeviewItemClick(folder);
            }
            await TestSessions.WaitFor(() => folders.IsDirty && !folders.Storage.IsCalculating);
            folders.BackUpCommandAsync.Execute().Subscribe();
            // The toolbar opens; its file list (a WPF view here) shows the walk-through, which the user skips.
            await TestSessions.WaitFor(() => shown.Contains(typeof(ToolbarViewModel)));
            Get<TooltipManager>().ShowTooltip();
            (await Screen<HomeTooltipViewModel>()).SkipCommand.Command.Execute().Subscribe();

            // The first pass creates this device's repository under its chosen name, then backs the folders up.
            var vault = Get<IDigitalVaultClient>();
            var backup = ClientInfo.Instance.BackupRepositoryName;
            await TestSessions.WaitFor(() => status.CurrentSyncState == SyncStates.Synced);
            Assert.Equal(new[] { AppStates.Authentication, AppStates.NetworkConfigUpdate, AppStates.LoggedIn, AppStates.Running }, published);
            Assert.Contains(await vault.GetRepositoriesFromServer(CancellationToken.None), r => r.Name == backup && r.DisplayName == "Study PC");
            var items = await vault.GetRepositoryItems(backup, CancellationToken.None);
            var roots = items.Where(i => i.IsRootFolder).Select(i => i.ServerPath).ToList();
            Assert.Equal(new[] { "Documents", "Pictures" }, roots.Select(Path.GetFileName).Order());
            var files = items.Where(i => i.Checksum != null).ToList();
            Assert.Equal(new[] { "a.txt", "p.jpg" }, files.Select(f => Path.GetFileName(f.ServerPath)).Order());
            Assert.All(files, f => Assert.Contains(roots, root => f.ServerPath.StartsWith(root + "/")));
            appStatus.Terminate();
            await signIn;
            Assert.Equal(AppTriggers.Exit, await run.WaitAsync(TimeSpan.FromSeconds(20)));
        }
    }
}
