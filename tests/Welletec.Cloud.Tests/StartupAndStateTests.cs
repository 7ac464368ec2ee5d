using System;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Xunit;

namespace Welletec.Cloud.Tests
{
    [CollectionDefinition("Locator", DisableParallelization = true)]
    public class LocatorCollection
    {
    }

    public interface IGreeting
    {
        string Text { get; }
    }

    public class Greeting : IGreeting
    {
        public string Text => "hello";
    }

    public class Greeter
    {
        public Greeter(IGreeting greeting, string suffix = "!")
        {
            Message = greeting.Text + suffix;
        }

        public string Message { get; }
    }

    [Collection("Locator")]
    public class ContainerExtensionsTests
    {
        [Fact]
        public void LazySingletonIsBuiltOnceWithItsConstructorParametersFromTheLocator()
        {
            Locator.SetLocator(new ModernDependencyResolver());
            ContainerExtensions.RegisterLazySingleton<IGreeting, Greeting>(Locator.CurrentMutable);
            Locator.CurrentMutable.RegisterLazySingleton<Greeter>();

            var first = Locator.Current.GetService<Greeter>();
            var second = Locator.Current.GetService<Greeter>();

            Assert.Equal("hello!", first.Message);
            Assert.Same(first, second);
        }

        [Fact]
        public void RegisterBuildsANewInstanceOnEachRequest()
        {
            Locator.SetLocator(new ModernDependencyResolver());
            ContainerExtensions.Register<IGreeting, Greeting>(Locator.CurrentMutable);

            Assert.NotSame(Locator.Current.GetService<IGreeting>(), Locator.Current.GetService<IGreeting>());
        }
    }

    public class StateHelpersTests
    {
        [Fact]
        public void AStopTriggerIsNotReplacedByALaterOne()
        {
            Assert.Equal(SyncTriggers.LogOut, SyncTriggers.LogOut.UpdateState(SyncTriggers.Idle));
            Assert.Equal(SyncTriggers.Unauthorized, SyncTriggers.Progress.UpdateState(SyncTriggers.Unauthorized));
        }

        [Fact]
        public void PauseResumesWhereSyncWas()
        {
            Assert.Equal(SyncTriggers.Sync, SyncStates.Syncing.GetPauseExiTrigger(SyncTriggers.Progress));
            Assert.Equal(SyncTriggers.Idle, SyncStates.Synced.GetPauseExiTrigger());
            Assert.Equal(SyncTriggers.Error, SyncStates.Restore.GetPauseExiTrigger(SyncTriggers.Error));
        }

        [Fact]
        public void ShutdownTriggerEndsTheAppStateMachine()
        {
            Assert.Equal(AppTriggers.Exit, AppTriggers.Finalize);
        }

        [Fact]
        public async Task StepAwaiterHandsOverEachCompletedStep()
        {
            var awaiter = new StateStepAwaiter<int>();
            var first = awaiter.GetStepAwaiter(CancellationToken.None);
            awaiter.SetStepComplete(1);
            Assert.Equal(1, await first);

            var second = awaiter.GetStepAwaiter(CancellationToken.None);
            Assert.False(second.IsCompleted);
            awaiter.SetStepComplete(2);
            Assert.Equal(2, await second);
        }

        [Fact]
        public async Task CancelledOnboardingWaitGivesTheCancelledResult()
        {
            var details = new OnBoardingDetails(StepResult.StatusCantBeFulFilled);
            using var cancellation = new CancellationTokenSource();
            var wait = details.GetOnBoardingStepAwaiter(cancellation.Token);
            cancellation.Cancel();

            Assert.Equal(StepResult.StatusCantBeFulFilled, await wait);

            var next = details.GetOnBoardingStepAwaiter(CancellationToken.None);
            details.SetOnBoardingComplete(StepResult.Completed);
            Assert.Equal(StepResult.Completed, await next);
        }

        [Fact]
        public void NetworkConfigUrlComesFromTheEnvironmentWhenNotConfigured()
        {
            Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", "http://127.0.0.1:5080/");
            try
            {
                Assert.Equal("http://127.0.0.1:5080/", AppSettings.NetworkConfigUrl);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", null);
            }
        }
    }
}
