/*
 * Parks the app state machine after logout. It waits on AppStatus for a sign-in, passing the app
 * cancellation token, and then returns START so the flow begins again.
 */
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    public sealed class LoggedOutState : StateAbstract<AppStates, AppTriggers, AppDataContext>
    {
        private readonly AppStatus _appStatus;

        public LoggedOutState(AppStatus appStatus) : base(AppStates.LoggedOut)
        {
            _appStatus = appStatus;
        }

        public override async Task<AppTriggers> Execute()
        {
            var cancellationToken = _appStatus.AppCancellationToken;
            await _appStatus.WaitForSignIn(cancellationToken).ConfigureAwait(false);
            return AppTriggers.START;
        }
    }
}
