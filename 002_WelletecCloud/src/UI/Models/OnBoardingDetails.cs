using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Hands the result of an onboarding screen to the state that waits for it, and carries what
    /// the user chose to restore.
    /// </summary>
    public class OnBoardingDetails
    {
        private readonly StepResult _cancelledResult;
        private readonly StateStepAwaiter<StepResult> _stepAwaiter = new StateStepAwaiter<StepResult>();

        /// <param name="cancelledResult">The result when the wait is cancelled.</param>
        public OnBoardingDetails(StepResult cancelledResult)
        {
            _cancelledResult = cancelledResult;
        }

        public string RestoreRepositoryName { get; set; }

        public string RestoreRepositoryDisplayName { get; set; }

        public async Task<StepResult> GetOnBoardingStepAwaiter(CancellationToken cancellationToken)
        {
            try
            {
                return await _stepAwaiter.GetStepAwaiter(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return _cancelledResult;
            }
        }

        /// <summary>
        /// The onboarding flow ends with this result.
        /// </summary>
        public void SetOnBoardingComplete(StepResult result)
        {
            _stepAwaiter.SetStepComplete(result);
        }

        /// <summary>
        /// One step of the onboarding flow ends with this result.
        /// </summary>
        public void SetStepComplete(StepResult result)
        {
            _stepAwaiter.SetStepComplete(result);
        }
    }
}
