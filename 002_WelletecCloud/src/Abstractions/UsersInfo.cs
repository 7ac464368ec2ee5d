using Newtonsoft.Json;
using Welletec.Cloud.Abstractions.UserManagement;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Members, invitations and storage usage of the account.</summary>
    public class UsersInfo
    {
        [JsonProperty("owner")]
        public User Owner { get; set; }

        [JsonProperty("currentUser")]
        public User CurrentUser { get; set; } = new User();

        [JsonProperty("isOwner")]
        public bool IsOwner { get; set; }

        [JsonProperty("acceptedMembers")]
        public List<User> AcceptedMembers { get; set; } = new List<User>();

        [JsonProperty("invitedMembers")]
        public List<User> InvitedMembers { get; set; } = new List<User>();

        [JsonProperty("usages")]
        /// <summary>Used bytes per accepted member.</summary>
        public List<double> Usages { get; set; } = new List<double>();

        [JsonProperty("usageByOthers")]
        public double UsageByOthers { get; set; }

        [JsonIgnore]
        public int MemberCount => AcceptedMembers.Count;
    }
}
