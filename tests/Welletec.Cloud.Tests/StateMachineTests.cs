using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.Metrics;
using Welletec.Cloud.Net;
using Welletec.Cloud.Net.Nab;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI.Common;
using Welletec.Cloud.UI.Devices.CpuUsage;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.States;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.SysTray.Update;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.CrossCutting;
using Welletec.Cloud.UI.Models;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The windows host: records which view each call shows and lets a test act as that view.
    /// </summary>
    public class WindowsDouble : HostDouble
    {
        public static Action<MethodInfo> Shown;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Shown?.Invoke(targetMethod);
            return base.Invoke(targetMethod, args);
        }
    }

    /// <summary>
    /// Drives the app and sync state machines through the program's own managers, factories and
    /// states as the container registers them; only the hosts (Windows APIs, the WPF dispatcher
    /// and windows) are test doubles.
    /// </summary>
    [Collection("Locator")]
    public class StateMachineTests : IClassFixture<CloudServerFixture>
    {
        /// <summary>Initializes the program's app state machine and runs it until it ends.</summary>
        internal static async Task<Task<AppTriggers>> StartApp()
        {
            var app = Locator.Current.GetService<AppStateManager>();
            await app.Initialize();
            return app.Execute();
        }

        /// <summary>Keeps every app state the status publishes, in order.</summary>
        internal static System.Collections.Concurrent.ConcurrentQueue<AppStates> RecordAppStates(AppStatus appStatus)
        {
            var published = new System.Collections.Concurrent.ConcurrentQueue<AppStates>();
            appStatus.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(AppStatus.CurrentAppState)) published.Enqueue(appStatus.CurrentAppState);
            };
            return published;
        }


        [Fact]
        public async Task AppStartsInitializesAuthenticatesWaitsForSignInAndEndsOnQuit()
        {
            var networkConfigUrl = Environment.GetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL");
            Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", null);
            try
            {
                TestSessions.BuildContainer();
                var appStatus = Locator.Current.GetService<AppStatus>();
                var published = RecordAppStates(appStatus);
                var run = await StartApp();
                // No stored session and no network settings: sign-in cannot be shown, so the app
                // waits logged out until the user asks to sign in.
                await TestSessions.WaitFor(() => appStatus.CurrentAppState == AppStates.LoggedOut);
                Assert.Equal(LoginStatus.LoggedOut, appStatus.LoginStatus);
                appStatus.SignIn();
                await TestSessions.WaitFor(() => published.Count(x => x == AppStates.Authentication) == 2);

                await TestSessions.WaitFor(() => appStatus.CurrentAppState == AppStates.LoggedOut);
                appStatus.Terminate();

                Assert.Equal(AppTriggers.Exit, await run.WaitAsync(TimeSpan.FromSeconds(10)));
                // Initialization is the first value, so only the states after it raise a change.
                Assert.Equal(new[] { AppStates.Authentication, AppStates.LoggedOut, AppStates.Authentication, AppStates.LoggedOut },
                    published.Take(4));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", networkConfigUrl);
            }
        }

        [Fact]
        public async Task SyncMachineRunsThroughItsStatesPausesResumesParksRetriesAndShutsDownOnQuit()
        {
            TestSessions.BuildContainer();
            // Signed in: the network settings come from the server stand-in.
            await Locator.Current.GetService<NetworkConfigUpdater>().Execute();
            var context = Locator.Current.GetService<SyncDataContext>();
            var status = Locator.Current.GetService<ClientStatus>();
            var appStatus = Locator.Current.GetService<AppStatus>();
            var folder = Path.Combine(TestEnvironment.Root, "sync-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            await context.Initialize(Path.Combine(folder, "devices"), folder, Locator.Current.GetService<IUpstreamLimitEnforcer>());
            var sync = Locator.Current.GetService<SyncStateManager>();

            await sync.Initialize();
            Assert.Equal(SyncStates.Initialization, status.CurrentSyncState);

            // Each trigger a state returns enters the state its name implies, built by the factory
            // from the container and publishing its own name.
            async Task Step(SyncTriggers trigger, SyncStates expected)
            {
                Assert.True(await sync.ChangeState(trigger), trigger.ToString());
                Assert.Equal(expected, status.CurrentSyncState);
                Assert.Equal(expected, appStatus.CurrentSyncState);
            }
            await Step(SyncTriggers.FileInitialization, SyncStates.RecoveringState);
            await Step(SyncTriggers.AddDeviceSetupPage, SyncStates.Sync_State);
            await Step(SyncTriggers.VFSSetupSucceeded, SyncStates.PreSync_State);
            await Step(SyncTriggers.Sync, SyncStates.Syncing);
            await Step(SyncTriggers.VersionIsUpToDate, SyncStates.Synced);
            await Step(SyncTriggers.ScheduleIdleTimer, SyncStates.Idle);
            var idleDelay = context.StateDelays.IdleStateDelay;
            Assert.Equal(idleDelay.Initial, idleDelay.Current);
            await Step(SyncTriggers.IdleTimeout, SyncStates.PreSync_State);
            await Step(SyncTriggers.Idle, SyncStates.Idle);
            // An idle pass straight after a pre-sync that found nothing lengthens the wait.
            Assert.True(idleDelay.Current > idleDelay.Initial);

            // Park on an error: the parked state reports it and waits; a resume retries with a
            // new pre-sync.
            var factory = Locator.Current.GetService<IStateFactory<SyncStates, SyncTriggers, SyncDataContext>>();
            var parked = factory.GetStateInstance(SyncStates.Parked);
            await parked.OnEntry(SyncTriggers.CommunicationFailure, context);
            var token = appStatus.LogInCancellationToken;
            var parkedRun = parked.Execute();
            await TestSessions.WaitFor(() => token.IsCancellationRequested);
            Assert.NotEqual(SyncError.None, status.SyncStateError);
            await appStatus.Resume();
            var retry = await parkedRun.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(SyncError.None, status.SyncStateError);
            await Step(retry, SyncStates.PreSync_State);

            // Pause while idle, resume back to idle, then quit: the machine shuts the sync session
            // down and ends with the trigger the app maps to its own exit.
            await Step(SyncTriggers.Idle, SyncStates.Idle);
            var paused = appStatus.Pause(waitUntilPaused: true);
            var run = sync.Execute();
            await paused.WaitAsync(TimeSpan.FromSeconds(10));
            await appStatus.Resume(waitUntilResumed: true).WaitAsync(TimeSpan.FromSeconds(10));
            await TestSessions.WaitFor(() => status.CurrentSyncState == SyncStates.Idle);
            appStatus.Terminate();

            Assert.Equal(SyncTriggers.QuitApplication, await run.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(SyncStates.ShuttingDownState, status.CurrentSyncState);
        }

        [Fact]
        public async Task SignInOnTheSignInScreenUpdatesNetworkSettingsBeforeThePostLoginChecks()
        {
            TestSessions.BuildContainer();
            var context = Locator.Current.GetService<AppDataContext>();
            await Locator.Current.GetService<NetworkConfigUpdater>().Execute();
            // The sign-in screen reports success as the web view does once the user signed in.
            WindowsDouble.Shown = shown =>
            {
                if (shown.IsGenericMethod && shown.GetGenericArguments().Last() == typeof(SsoWebViewModel))
                {
                    var details = (AuthenticationDetails)typeof(AppDataContext)
                        .GetProperty("AuthenticationDetails", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
                    details.UserId = "sso-" + Guid.NewGuid().ToString("N");
                    details.SetAuthenticationComplete(AuthenticationDetails.AuthenticationCompleteResult.Success);
                }
            };
            var appStatus = Locator.Current.GetService<AppStatus>();
            var published = RecordAppStates(appStatus);
            var run = await StartApp();
            await TestSessions.WaitFor(() => published.Contains(AppStates.LoggedIn));
            appStatus.Terminate();

            Assert.Equal(AppTriggers.Exit, await run.WaitAsync(TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { AppStates.Authentication, AppStates.NetworkConfigUpdate, AppStates.LoggedIn }, published.Take(3));
        }

        [Fact]
        public async Task AppSignsInWithAStoredSessionRunsTheSyncMachineAndEndsOnQuit()
        {
            TestSessions.BuildContainer();
            var context = Locator.Current.GetService<AppDataContext>();
            // The network settings, which the update check loads in the background at start.
            await Locator.Current.GetService<NetworkConfigUpdater>().Execute();
            var carriers = context.NetworkConfig.Carriers;
            // The session an earlier sign-in stored, terms accepted.
            await TestSessions.SignIn(context, "state-");
            using var http = new System.Net.Http.HttpClient();
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", context.AuthenticationDetails.DvToken);
            (await http.PostAsync(carriers.TermsAndConditionUrl + "/accepted", new System.Net.Http.StringContent(
                "{\"version\":\"1\"}", System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            // A returning user: e-mail collected, device onboarding skipped, walk-through dismissed.
            context.UserSettings.HasCollectedEmail = true;
            context.UserSettings.OnBoardingStatus = OnBoardingStatus.Skipped;
            Locator.Current.GetService<TooltipManager>().DismissTooltip();
            var appStatus = Locator.Current.GetService<AppStatus>();
            var status = Locator.Current.GetService<ClientStatus>();
            var published = RecordAppStates(appStatus);
            var syncStates = new System.Collections.Concurrent.ConcurrentQueue<SyncStates>();
            status.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ClientStatus.CurrentSyncState)) syncStates.Enqueue(status.CurrentSyncState);
            };
            var run = await StartApp();
            // The stored session needs no sign-in screen: the post-login checks pass against the
            // server, the app runs, and its sync machine syncs the (empty) account.
            await TestSessions.WaitFor(() => status.CurrentSyncState == SyncStates.Synced);
            Assert.Equal(LoginStatus.LoggedIn, appStatus.LoginStatus);
            appStatus.Terminate();

            Assert.Equal(AppTriggers.Exit, await run.WaitAsync(TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { AppStates.Authentication, AppStates.LoggedIn, AppStates.Running, AppStates.Shutdown }, published);
            Assert.Equal(new[] { SyncStates.RecoveringState, SyncStates.Sync_State, SyncStates.PreSync_State, SyncStates.Syncing, SyncStates.Synced },
                syncStates.SkipWhile(x => x != SyncStates.RecoveringState).Take(5));
            Assert.Equal(SyncStates.ShuttingDownState, status.CurrentSyncState);
        }
    }

}
