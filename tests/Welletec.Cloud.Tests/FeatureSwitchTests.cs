using System.Collections.Concurrent;
using System.Reflection;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Metrics;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// Feature switches and the metrics destination as a signed-in user of the server stand-in gets them, through the
    /// program's container. The override is off by design (nothing reads it), so the server is the source here.
    /// </summary>
    [Collection("Locator")]
    public class FeatureSwitchTests : IClassFixture<CloudServerFixture>, IEnableMetricsEventManager
    {
        private static CancellationToken Ct => CancellationToken.None;
        private readonly CloudServerFixture _server;
        private readonly ConcurrentQueue<string> _shown = new();

        public FeatureSwitchTests(CloudServerFixture server)
        {
            _server = server;
            TestSessions.BuildContainer();
            WindowsDouble.Shown = m => _shown.Enqueue(m.IsGenericMethod ? m.GetGenericArguments().Last().Name : m.Name);
        }

        private static T Get<T>() => Locator.Current.GetService<T>();

        /// <summary>Signs a new user in (<see cref="TestSessions.SignInAsync"/>) and enters the logged-in state.</summary>
        private static async Task<SyncDataContext> SignInAsync(string name)
        {
            var sync = await TestSessions.SignInAsync(name);
            var app = sync.AppDataContext;
            var states = Get<IStateFactory<AppStates, AppTriggers, AppDataContext>>();
            states.Initialize();
            await states.GetStateInstance(AppStates.LoggedIn).OnEntry(AppTriggers.AuthenticationCompleted, app);
            return sync;
        }

        [Fact]
        public async Task ServerSwitchesShowSettingsPreferencesBacktrackAndTheAddDeviceAndRestoreOnboarding()
        {
            var sync = await SignInAsync("sue");
            await sync.Client.CreateRepository("OTHER-PC", new Dictionary<string, string>
            {
                ["deviceType"] = "DESKTOP", ["platform"] = ClientInfo.Instance.OsFamily, ["deviceDisplayName"] = "Office"
            }, Ct);

            Get<BetaService>().Init();

            await TestSessions.WaitFor(() => Get<UserManagementFeature>().IsEnabled);
            Assert.True(Get<BacktrackFeature>().ShowBacktrackFeature);
            var menus = Get<CommandItemManager>();
            Assert.True(menus.GetCommand("Settings").IsVisible);
            Assert.True(menus.GetCommand("Open_Preferences").IsVisible);
            // The metadata sync's user-info task learns from the listed repositories that the user can backtrack.
            await Get<UserInfoTask>().Execute(Ct);
            await TestSessions.WaitFor(() => menus.IsBacktrackEnabled);

            var onboarding = Get<AddDeviceSetup>().Execute(SyncTriggers.AddDeviceSetupPage);
            await TestSessions.WaitFor(() => _shown.Contains(nameof(AddDeviceViewModel)));
            var screen = Get<AddDeviceViewModel>();
            await ((Caliburn.Micro.IActivate)screen).ActivateAsync(Ct);
            Assert.True(screen.HasCompatibleRepositories);
            screen.RestoreDeviceCommand.Execute().Subscribe();
            Assert.Contains(nameof(RestoreFromViewModel), _shown);
            screen.NotNowCommand.Execute().Subscribe();
            Assert.Equal(SyncTriggers.AddDeviceSetupPage, await onboarding.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task MetricsOfTheRunningClientReachTheIntakeTheNetworkConfigurationNames()
        {
            await SignInAsync("max");
            var markers = new[] { Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N") };

            // The first is only stored (as window events are) and goes out with the publish the second starts.
            this.CreateSingleEventInfo(MetricsEvent.OverrideSettings, true, (MetricsEventProperties.REASON, markers[0]));
            this.CreateSingleEventInfo(MetricsEvent.OverrideSettings, (MetricsEventProperties.REASON, markers[1]));

            using var http = new HttpClient();
            await TestSessions.WaitFor(async () =>
            {
                var intake = await http.GetStringAsync(_server.BaseUrl + "/apm/intake/v2/events");
                return markers.All(intake.Contains);
            });
        }
    }
}
