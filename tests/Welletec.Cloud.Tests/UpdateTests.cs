using System.Reactive.Linq;
using Microsoft.AspNetCore.Builder;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.Stubs.CloudServer;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The update check, the update card and Help's e-mail support through the program's own container, against the
    /// server stand-in started with the README's start options. Only hosts are doubles: the platform, the windows, the
    /// installer start, the network check (it reaches outside addresses) and the shell that opens a mail address.
    /// </summary>
    [Collection("Locator")]
    public class UpdateTests
    {
        private readonly List<string> _installerStarts = new();

        public UpdateTests()
        {
            TestSessions.BuildContainer();
            Locator.CurrentMutable.RegisterConstant<IPlatformUpdateInstaller>(new RecordingInstaller(_installerStarts));
        }

        private static T Get<T>() => Locator.Current.GetService<T>();

        /// <summary>Starts the stand-in in-process as the README starts it, with the given start options, and points the program at it.</summary>
        private static async Task<WebApplication> StartServer(params string[] options)
        {
            var server = CloudServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(options).ToArray());
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", server.Urls.First());
            Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CHECK_URL", server.Urls.First() + "/");
            return server;
        }

        [Fact]
        public async Task ANewerVersionOfferedAtStartIsFoundShownOnTheCardDownloadedAndInstalled()
        {
            var offered = new Version(ClientInfo.Instance.Version.Major + 1, 0, 0, 0);
            var installerFile = Path.Combine(TestEnvironment.Root, "server-" + Guid.NewGuid().ToString("N"), "Dalradex Cloud Setup.msi");
            await using var server = await StartServer("--update-version", offered.ToString(), "--update-installer", installerFile);
            var updates = Get<UpdateManager>();
            var toolbar = Get<ToolbarContentManager>();
            var installers = Get<InstallerDownloader>();
            // A download of this version that was cut off left its part behind; that part is no installer.
            var installersFolder = Path.Combine(Welletec.CrossSolution.CrossSolutionSettings.AppDataPath, "Installers");
            Directory.CreateDirectory(installersFolder);
            File.WriteAllText(Path.Combine(installersFolder, $"Dalradex Cloud Setup {offered}.tmp"), "inst");

            // The named installer is not there yet: the download fails, and the update still goes ahead, as the host
            // answers a high version for a package it cannot read.
            updates.StartCheckingForUpdates();
            await TestSessions.WaitFor(() => updates.CurrentUpdaterStatus == UpdateManager.UpdateStatus.UpdateAvailable
                                             && toolbar.BottomNotification is UpdateNotificationViewModel);
            Assert.Equal(string.Empty, installers.GetLatestInstaller().InstallerPath);

            // Once the server has the file, "Check for updates" downloads it and the card's Update starts it.
            Directory.CreateDirectory(Path.GetDirectoryName(installerFile));
            File.WriteAllText(installerFile, "installer");
            updates.StartCheckingUpdateManually();
            await TestSessions.WaitFor(() => installers.GetLatestInstaller().AvailableSemanticVersion == offered
                                             && updates.CurrentUpdaterStatus == UpdateManager.UpdateStatus.UpdateAvailable
                                             && toolbar.BottomNotification is UpdateNotificationViewModel);
            var card = Assert.IsType<UpdateNotificationViewModel>(toolbar.BottomNotification);
            card.Activator.Activate();
            card.UpdateCommand.Command.Execute().Subscribe();

            var downloaded = installers.GetLatestInstaller().InstallerPath;
            Assert.Equal("installer", File.ReadAllText(downloaded));
            Assert.Equal(new[] { $"progress {downloaded} True" }, _installerStarts);
        }

        [Fact]
        public async Task EmailSupportInHelpOpensTheMailAddressOfTheConfiguration()
        {
            await using var server = await StartServer();
            await Get<NetworkConfigUpdater>().UpdateGlobalSettingsAsync(true);
            var config = (NetworkConfig)TestSessions.Internal(Get<AppDataContext>(), "NetworkConfig");

            // The shell's URL opener (the host) records what it is asked to open.
            var shell = Path.Combine(TestEnvironment.Root, "shell-" + Guid.NewGuid().ToString("N"));
            var opened = Path.Combine(shell, "opened");
            Directory.CreateDirectory(shell);
            File.WriteAllText(Path.Combine(shell, "xdg-open"), $"#!/bin/sh\nprintf '%s' \"$1\" > '{opened}.tmp' && mv '{opened}.tmp' '{opened}'\n");
            File.SetUnixFileMode(Path.Combine(shell, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", shell + Path.PathSeparator + path);
            try
            {
                Get<HelpViewModel>().EmailCommand.Execute().Subscribe();
                await TestSessions.WaitFor(() => File.Exists(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Contains("@", config.Carriers.HelpEmail);
            Assert.StartsWith($"mailto:{config.Carriers.HelpEmail}?subject=", File.ReadAllText(opened));
        }

        /// <summary>The Windows installer host: records each installer start; a package it cannot read answers 99.0, as the host does.</summary>
        private class RecordingInstaller : IPlatformUpdateInstaller
        {
            private readonly List<string> _starts;

            public RecordingInstaller(List<string> starts) => _starts = starts;

            public bool IsEligibleForUpdate() => true;

            public Version RetrieveInstallerVersion(string msiPath) => new Version(99, 0, 0, 0);

            public void UpdateSilentlyAndRestart(string installerFilePath) => _starts.Add("silent " + installerFilePath);

            public void UpdateWithProgressBar(string installerFilePath, bool restartAfterUpdate) => _starts.Add($"progress {installerFilePath} {restartAfterUpdate}");

            public void UpdateManually(string installerFilePath, bool restartAfterUpdate) => _starts.Add("manual " + installerFilePath);
        }
    }
}
