using System.Reflection;
using Splat;
using System.Reactive.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.CrossCutting;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The device, storage, feedback, beta and contact e-mail jobs through the program's own screens and providers,
    /// built by the program's container for a user signed in at the server stand-in; only hosts are doubles.
    /// </summary>
    [Collection("Locator")]
    public class AccountJobTests : IClassFixture<CloudServerFixture>
    {
        private static CancellationToken Ct => CancellationToken.None;
        private readonly CloudServerFixture _server;

        public AccountJobTests(CloudServerFixture server)
        {
            _server = server;
            TestSessions.BuildContainer();
        }

        private static T Get<T>() => Locator.Current.GetService<T>();

        private static Task Repository(SyncDataContext sync, string name, string deviceType, string displayName = null) =>
            sync.Client.CreateRepository(name, new Dictionary<string, string>
            {
                ["deviceType"] = deviceType,
                ["platform"] = ClientInfo.Instance.OsFamily,
                ["deviceDisplayName"] = displayName ?? name
            }, Ct);


        private static IEnumerable<string> Errors(System.ComponentModel.INotifyDataErrorInfo screen, string property) =>
            screen.GetErrors(property)?.Cast<string>() ?? Enumerable.Empty<string>();

        [Fact]
        public async Task ThePlanListOffersTheStoragePlansOfANormalAccount()
        {
            await TestSessions.SignInAsync("pia");
            var plans = Get<IStoragePlanProvider>();

            Assert.Equal(new[] { "CLOUD_5GB", "CLOUD_500GB", "CLOUD_UNLIMITED" }, plans.GetChoosablePlans().Select(p => p.PlanCode));
            Assert.True(plans.CurrentUserPlan.IsBackupAllowed);

            // Upgrading waits while a backup is syncing.
            var account = Get<MyAccountViewModel>();
            Get<AppDataContext>().ClientStatus.CurrentSyncState = SyncStates.Syncing;
            account.UpgradeCommand.Execute().Subscribe();
            Assert.True(account.ShowToastNotification);
            Assert.Equal(Strings.StillBackingUpWarningMessage, account.ToastMsgTitle);
        }

        [Fact]
        public async Task AddThisDeviceCountsTheOtherDevicesAndOffersRestoreFromARecoverableOne()
        {
            var sync = await TestSessions.SignInAsync("abe");
            await Repository(sync, Environment.MachineName, "DESKTOP");
            await Repository(sync, "OTHER-PC", "DESKTOP", "Office");
            await Repository(sync, "WEB", "VZWEB");
            var devices = Get<IDevicesHelper>();
            await devices.InitializeAsync();

            var screen = Get<AddDeviceViewModel>();
            await ((Caliburn.Micro.IActivate)screen).ActivateAsync(Ct);

            Assert.Equal(1, screen.DeviceCount);
            Assert.True(screen.HasCompatibleRepositories);
            var restorable = devices.EligibleDevices.First();
            Assert.Equal(("OTHER-PC", "Office", true), (restorable.RepositoryName, restorable.DeviceName, restorable.IsRecoverable));
        }

        [Fact]
        public async Task NameThisDeviceRefusesReservedCharactersAndANameInUseThenRenamesOnTheServer()
        {
            var sync = await TestSessions.SignInAsync("cy");
            var clientInfo = ClientInfo.Instance;
            var displayName = clientInfo.BackupRepositoryDisplayName;
            try
            {
                // This device was added under its old name: the first pass created its repository.
                clientInfo.BackupRepositoryDisplayName = "Old name";
                await TestSessions.AddBackupFolder(sync, Get<IUpstreamLimiter>(), Path.Combine(TestEnvironment.Root, "cy-" + Guid.NewGuid().ToString("N"), "Docs"), null);
                await Repository(sync, "OTHER-PC", "DESKTOP", "Office");
                var screen = Get<DeviceNameViewModel>();
                await TestSessions.WaitFor(() => screen.DisplayDeviceName == "Old name");
                screen.DisplayDeviceName = "a/b";
                screen.SaveCommandAsync.Execute().Subscribe();
                await TestSessions.WaitFor(() => screen.HasErrors);
                Assert.Contains(string.Format(Strings.OnBoardingDeviceNameInvalidCharactersError, "/ \\ : * ? \" < > |"), Errors(screen, nameof(screen.DisplayDeviceName)));

                screen.DisplayDeviceName = " office ";
                screen.SaveCommandAsync.Execute().Subscribe();
                await TestSessions.WaitFor(() => Errors(screen, nameof(screen.DisplayDeviceName)).Contains(Strings.OnBoardingDeviceNameError));

                screen.DisplayDeviceName = " Study ";
                screen.SaveCommandAsync.Execute().Subscribe();
                await TestSessions.WaitFor(() => clientInfo.BackupRepositoryDisplayName == "Study");
                Assert.False(screen.HasErrors);
                Assert.True(await Get<IDevicesHelper>().UpdateDisplayNameToServer());
                Assert.Contains(await sync.ServerMetadata.GetRepositoriesFromServer(Ct),
                    r => r.Name == clientInfo.BackupRepositoryName && r.DisplayName == "Study");
            }
            finally
            {
                clientInfo.BackupRepositoryDisplayName = displayName;
                clientInfo.LastDisplayName = null;
            }
        }

        [Fact]
        public async Task StorageUsageShowsThePlanQuotaAndWhatEachDeviceUses()
        {
            var sync = await TestSessions.SignInAsync("dee");
            await Repository(sync, "OTHER-PC", "DESKTOP");
            await sync.Client.CreateFolder("OTHER-PC", null, "Docs", "/", null, Ct);
            await sync.Client.UploadFile("OTHER-PC", null, "/Docs/a.txt", new MemoryStream(new byte[4096]), Ct);
            await Get<UserInfoTask>().Execute(Ct);
            await sync.ServerMetadata.SynchronizeRepositoriesMetadata(await sync.ServerMetadata.GetRepositoriesFromServer(Ct), Ct);

            var storage = Get<NonShareableStorageViewModel>();
            Assert.Equal(Get<IStoragePlanProvider>().CurrentUserPlan.Quota, storage.TotalStorage);
            Assert.EndsWith(Strings.RemainingText, storage.AvailableStorage);
            Assert.Equal(4096d, storage.StorageAllocationMemberwiseList[Strings.SettingsMyAccountYouText]);

            var device = Assert.Single(await Get<DeviceStorageCalculator>().GetDevices(), d => d.Storage > 0);
            Assert.Equal(4096, device.Storage);
        }

        [Fact]
        public async Task FeedbackIsSentToTheMetricsIntakeAsAUserFeedbackEvent()
        {
            var sync = await TestSessions.SignInAsync("eli");
            var app = sync.AppDataContext;
            app.ClientStatus.UserInfo.ContactEmail = "eli@example.org";
            // A dismissed prompt stays dismissed once it has a date.
            Get<FeedbackProvider>().CancelFeedback();
            Assert.Equal(FeedbackStatus.Dismissed, app.UserSettings.FeedbackStatus);
            var screen = Get<FeedbackViewModel>();
            app.SettingsSelectedTemplate = SettingsTemplateEnum.Feedback;
            screen.FeedbackRatings = 4;
            screen.FeedbackReview = "review-" + Guid.NewGuid().ToString("N");
            screen.CanContactUserForFeedback = true;

            screen.SubmitCommandMethod();
            Assert.True(Get<FeedbackProvider>().IsFeedbackReviewSubmissionSuccess);
            Assert.True(app.UserSettings.CanContactUserForFeedback);
            await Get<IMetricsEventPublisher>().BulkPublish();

            using var http = new HttpClient();
            var events = await http.GetStringAsync(_server.BaseUrl + "/apm/intake/v2/events");
            Assert.Contains(events.Split('\n'), l => l.Contains("\"User Feedback\"") && l.Contains("\"FEEDBACK_RATING\":4") &&
                l.Contains(screen.FeedbackReview) && l.Contains("\"EMAIL\":\"eli@example.org\""));
        }

        [Fact]
        public async Task AContactEmailInUseIsRefusedOnTheCaptureAndEditScreensAndAFreeOneIsTaken()
        {
            await TestSessions.SignInAsync("gil");
            Assert.Equal(APIConstants.ApiResult.Success, await Get<ICaptureEmailService>().ValidateEmailAsync("gil@example.org", Ct));
            TestSessions.BuildContainer();
            var app = (await TestSessions.SignInAsync("hal")).AppDataContext;

            var capture = Get<CaptureEmailViewModel>();
            capture.DisplayMemberEmail = "gil@example.org";
            capture.TextChangedCommand.Execute().Subscribe();
            await capture.ContinueWithCapturedEmailCommand.CanExecute.FirstAsync(can => can);
            capture.ContinueWithCapturedEmailCommand.Execute().Subscribe();
            await TestSessions.WaitFor(() => Errors(capture, nameof(capture.DisplayMemberEmail)).Contains(Strings.CaptureEmailAlreadyInUse));

            var edit = Get<EditEmailViewModel>();
            app.SettingsSelectedTemplate = SettingsTemplateEnum.EditEmail;
            edit.DisplayMemberEmail = "gil@example.org";
            edit.UpdateCommand.Execute().Subscribe();
            await TestSessions.WaitFor(() => Errors(edit, nameof(edit.DisplayMemberEmail)).Contains(Strings.DuplicateEmailAddress));
            Assert.Equal(SettingsTemplateEnum.EditEmail, app.SettingsSelectedTemplate);

            edit.DisplayMemberEmail = "hal@example.org";
            edit.UpdateCommand.Execute().Subscribe();
            await TestSessions.WaitFor(() => Get<FeedbackProvider>().IsEditEmailSuccess == true);
            Assert.Equal("hal@example.org", app.ClientStatus.UserInfo.ContactEmail);
            Assert.Equal(SettingsTemplateEnum.Feedback, app.SettingsSelectedTemplate);
        }
    }
}
