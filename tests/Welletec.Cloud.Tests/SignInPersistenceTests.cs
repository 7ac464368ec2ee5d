using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reflection;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI;
using Welletec.Cloud.UI.Devices.CpuUsage;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.ViewModels;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>The platform host: records what launch at logon is asked to be, and the Run key then holds that.</summary>
    public class LaunchAtLogonDouble : HostDouble
    {
        public static readonly ConcurrentQueue<bool> Requests = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var answer = base.Invoke(targetMethod, args);
            if (targetMethod.Name == nameof(IPlatform.TryEnableLaunchAtLogon))
            {
                Requests.Enqueue((bool)args[0]);
                args[1] = args[0];
                return true;
            }
            return answer;
        }
    }

    /// <summary>
    /// What the client keeps from one start to the next — the signed-in user, its own settings, the onboarding
    /// result — and what it forgets on a reset, through the program's own container and states against the server
    /// stand-in; only the hosts are doubles. A start is a new container; the Credential Manager (a host) lasts.
    /// </summary>
    [Collection("Locator")]
    public class SignInPersistenceTests : IClassFixture<CloudServerFixture>
    {
        private static T Get<T>() => Locator.Current.GetService<T>();

        /// <summary>The client a new start of the program builds.</summary>
        private static ClientInfo NewClient() => (ClientInfo)Activator.CreateInstance(typeof(ClientInfo), true);

        /// <summary>
        /// Starts the app, signs the user in on the stand-in's page whenever the sign-in screen shows, and quits once
        /// the user is logged in. Tells whether the sign-in screen showed.
        /// </summary>
        private static async Task<bool> StartSignedInAndQuit(MemoryCredentialStore credentials, string user)
        {
            TestSessions.BuildContainer();
            Locator.CurrentMutable.RegisterConstant<ICredentialStore>(credentials);
            await Get<NetworkConfigUpdater>().Execute();
            var appStatus = Get<AppStatus>();
            var signIn = Task.CompletedTask;
            WindowsDouble.Shown = shown =>
            {
                if (appStatus.CurrentAppState == AppStates.Authentication && shown.IsGenericMethod && shown.GetGenericArguments().Last() == typeof(SsoWebViewModel))
                {
                    signIn = TestSessions.SignInOn(Get<SsoWebViewModel>(), user);
                }
            };
            var published = StateMachineTests.RecordAppStates(appStatus);
            var run = await StateMachineTests.StartApp();
            await TestSessions.WaitFor(() => published.Contains(AppStates.LoggedIn));
            await signIn;
            appStatus.Terminate();
            Assert.Equal(AppTriggers.Exit, await run.WaitAsync(TimeSpan.FromSeconds(20)));
            return signIn != Task.CompletedTask;
        }

        [Fact]
        public async Task ASignedInUserStartsAgainWithoutTheSignInScreenUntilTheClientIsReset()
        {
            var credentials = new MemoryCredentialStore();
            var user = "back-" + Guid.NewGuid().ToString("N")[..8];

            Assert.True(await StartSignedInAndQuit(credentials, user));
            Assert.False(await StartSignedInAndQuit(credentials, user));
            // --reset: the next start is that of a fresh client, which asks for a sign-in. The reset comes at a start,
            // after the plan load that the quit left running (it stores the session) has ended, as a new process would.
            await Task.Delay(TimeSpan.FromSeconds(2));
            ClientInfo.Instance.Reset();
            Assert.True(await StartSignedInAndQuit(credentials, user));
        }

        [Fact]
        public async Task LaunchAtLogonTurnedOffInTheSettingsStaysOffAtTheNextStart()
        {
            TestSessions.BuildContainer();
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IPlatform, LaunchAtLogonDouble>());
            Locator.CurrentMutable.RegisterConstant(NewClient());
            Get<OtherSettingsViewModel>().StartOnStartUpEnabled = false;
            LaunchAtLogonDouble.Requests.Clear();

            TestSessions.BuildContainer();
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IPlatform, LaunchAtLogonDouble>());
            Locator.CurrentMutable.RegisterConstant(NewClient());
            var appStatus = Get<AppStatus>();
            var run = await StateMachineTests.StartApp();
            await TestSessions.WaitFor(() => !LaunchAtLogonDouble.Requests.IsEmpty);
            appStatus.Terminate();
            await run.WaitAsync(TimeSpan.FromSeconds(20));

            Assert.Equal(new[] { false }, LaunchAtLogonDouble.Requests);
        }

        /// <summary>Onboarding is reached with plan selection on, which the account's properties turn on after the sign-in.</summary>
        [Fact]
        public async Task NotNowOnTheAddDeviceScreenSkipsOnboardingWithoutAddingADevice()
        {
            TestSessions.BuildContainer();
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IWindowViewManager, WindowsDouble>());
            var shown = false;
            WindowsDouble.Shown = m => shown |= m.IsGenericMethod && m.GetGenericArguments().Last() == typeof(AddDeviceViewModel);
            var sync = await TestSessions.SignInAsync("later");
            // As the logged-in state does: the account's properties turn plan selection on.
            Get<BetaService>().Init();
            await TestSessions.WaitFor(() => Get<PlanSelectionFeature>().IsEnabled);
            var screen = Get<AddDeviceViewModel>();

            var run = Get<AddDeviceSetup>().Execute(SyncTriggers.AddDeviceSetupPage);
            await TestSessions.WaitFor(() =>
            {
                if (shown) screen.NotNowCommand.Execute().Subscribe();
                return run.IsCompleted;
            });
            await run;
            WindowsDouble.Shown = null;

            Assert.Equal(OnBoardingStatus.Skipped, sync.AppDataContext.UserSettings.OnBoardingStatus);
            Assert.Equal(DeviceStatus.New, sync.ClientStatus.DeviceStatus);
        }

        [Fact]
        public void WithoutAnOverrideTheCpuMonitorsMeasureAsTheAppSettingsSay()
        {
            TestSessions.BuildContainer();
            var settings = Get<AppSettings>();
            var monitor = (CpuUsageMonitor)Get<ICpuUsageMonitor>();
            var high = (HighCpuUsageMonitor)Get<IHighCpuUsageMonitor>();

            Assert.False(Get<IFeatureValueProvider>().IsAvailable);
            Assert.Equal(settings.CpuUsageMeasureDuration, monitor.CpuUsageMeasureDuration);
            Assert.Equal(settings.CpuUsageHighPercentageThreshold, high.CpuUsageHighPercentageThreshold);
            Assert.Equal(settings.CpuUsageExcessiveDurationThreshold, high.CpuUsageExcessiveDurationThreshold);
        }
    }
}
