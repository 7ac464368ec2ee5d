using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Whether plan owners can manage the members of their plan ("UserManagementFeature"), and the
    /// summary of those members.
    /// </summary>
    public class UserManagementFeature : FeatureValue
    {
        private readonly IInviteService _inviteService;

        public UserManagementFeature(IFeatureValueProvider featureValueProvider, IInviteService inviteService)
            : base(featureValueProvider)
        {
            _inviteService = inviteService;
        }

        public Task<UsersInfo> GetUsersInfoAsync()
        {
            return _inviteService.GetInviteSummaryAsync(CancellationToken.None);
        }
    }
}
