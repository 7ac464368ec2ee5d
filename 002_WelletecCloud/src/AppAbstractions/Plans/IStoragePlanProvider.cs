using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions.Plans
{
    /// <summary>
    /// The user's current plan, the plans on offer and the plan changes.
    /// </summary>
    public interface IStoragePlanProvider
    {
        IStoragePlan CurrentUserPlan { get; }

        string CurrentPlanName { get; }

        bool HasNewPlanSelected { get; }

        UserType CurrentUserType { get; }

        int DaysRemainingToArchive { get; }

        bool IsUserInGracePeriod { get; }

        bool CanUserCancelPlan { get; }

        bool CanUserChangePlan { get; }

        bool IsFiosNewUser { get; }

        bool IsFiosExistingUser { get; }

        bool IsOttUser { get; }

        bool HasPlanChangedByExternalMeans { get; }

        bool CanUserArchiveCloud { get; }

        long ArchivePlanUsage { get; }

        bool MultiArchiveAccountExists { get; }

        string PlanSelectionFooter { get; }

        void Clear();

        void Update(IUserInfo info);

        Task CompleteExternalPlanChange();

        void CompletePlanChange();

        Task<bool> LoadPlansAsync(CancellationToken cancellationToken);

        Task<bool> VerifyCurrentPlan(CancellationToken cancellationToken);

        IStoragePlan GetRecommendedPlan();

        List<IStoragePlan> GetChoosablePlans();

        Task<PlanSelectionResult> LeaveCloudAsync(CancellationToken cancellationToken);

        Task<bool> SetStoragePlanForUserAsync(IStoragePlan plan, CancellationToken cancellationToken);

        Task<bool> SetStoragePlanForUserAsync(string planCode, CancellationToken cancellationToken);

        Task<PlanSelectionResult> PresentPlansForSetupAsync();

        Task<PlanSelectionResult> PresentPlansAtLoginForUpgradeAsync(OnBoardingStatus status);

        Task<PlanSelectionResult> PresentPlansForChangePlanAsync();

        void ConfirmSelection(IStoragePlan plan);

        void CancelSelection();

        bool ResetLeftCloud();

        Task<bool> RestoreAccount(IStoragePlan plan, CancellationToken cancellationToken);

        Task<bool> ModifyAccount(IStoragePlan plan, CancellationToken cancellationToken);

        Task<bool> ModifyStoragePlanForUserAsync(string planCode, CancellationToken cancellationToken);

        void ShowPlanChangeNotifiction();

        Task<AccountResponse> FetchAccountResponse(CancellationToken cancellationToken);
    }
}
