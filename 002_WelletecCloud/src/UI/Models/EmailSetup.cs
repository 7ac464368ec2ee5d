/*
 * Collects the user's email as an onboarding step, showing the capture view only while
 * HasCollectedEmail is false. Execute passes its trigger through when the email was already
 * collected or the view reports Completed, and returns LogOut otherwise. The outcome is stored in
 * HasCollectedEmail, so once collection succeeds later runs skip the view.
 */
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.ViewModels;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    public class EmailSetup : IEnableMetricsEventManager,  IEnableLogger
    {
        readonly IWindowViewManager _windowManager;
        readonly SyncDataContext _syncDataContext;

        public EmailSetup(SyncDataContext syncDataContext, IWindowViewManager windowManager)
        {
            _syncDataContext = syncDataContext;
            _windowManager = windowManager;
        }

        public async Task<SyncTriggers> Execute(SyncTriggers defaultExitTrigger)
        {
            // Only an explicit false sends the user to LogOut; an exception from the awaiter
            // passes through to the caller.
            if ((await CollectedEmailAsync().ConfigureAwait(false)) == false)
            {
                this.Log().Info("Failed to collect email. Logging out.");
                defaultExitTrigger = SyncTriggers.LogOut;
            }

            return defaultExitTrigger;
        }

        async Task<bool> CollectedEmailAsync()
        {
            this.Log().Info("HasCollectedEmail: " + _syncDataContext.AppDataContext.UserSettings.HasCollectedEmail + $".  {GetType().Name}");

            if (_syncDataContext.AppDataContext.UserSettings.HasCollectedEmail)
            {
                return true;
            }

            _windowManager
                .DisplayConductorViewFor<MasterViewModel, CaptureEmailViewModel>();

            var completionStep = await _syncDataContext.AppDataContext.OnBoardingDetails
                .GetOnBoardingStepAwaiter(_syncDataContext.LogInCancellationToken)
                .ConfigureAwait(false);

            // Only Completed counts; any other StepResult, Skip included, stores false, so the
            // capture view is shown again on the next run.
            var hasCollected = StepResult.Completed == completionStep;
            _syncDataContext.AppDataContext.UserSettings.HasCollectedEmail = hasCollected;

            return hasCollected;
        }
    }
}
