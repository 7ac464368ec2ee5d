using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Whether plan owners can manage the members of their plan ("UserManagementFeature"), and the
    /// summary of those members. The override's switch wins when the override was read; otherwise
    /// the account's beta features decide.
    /// </summary>
    public class UserManagementFeature : FeatureValue
    {
        private readonly IInviteService _inviteService;

        public UserManagementFeature(IFeatureValueProvider featureValueProvider, IInviteService inviteService, ClientStatus clientStatus)
            : base(featureValueProvider)
        {
            _inviteService = inviteService;
            ApplyBetaFeatures(clientStatus.BetaFeatures);
        }

        public bool ApplyBetaFeatures(BetaFeatures betaFeatures)
        {
            if (!FeatureValueProvider.IsAvailable)
                IsEnabled = betaFeatures.HasFlag(BetaFeatures.UserManagement);
            return IsEnabled;
        }

        public Task<UsersInfo> GetUsersInfoAsync()
        {
            return _inviteService.GetInviteSummaryAsync(CancellationToken.None);
        }
    }
}
