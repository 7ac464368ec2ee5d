using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions.UserManagement
{
    /// <summary>A member of the account or an invitation to it.</summary>
    public class User
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("accountType")]
        public AccountType AccountType { get; set; }

        [JsonProperty("attributes")]
        public UserAttributes Attributes { get; set; } = new UserAttributes();

        [JsonProperty("inviteStatus")]
        public InvitationStatus InviteStatus { get; set; }

        [JsonProperty("memberType")]
        public int MemberType { get; set; }

        [JsonProperty("usage")]
        public double Usage { get; set; }

        [JsonIgnore]
        public string DisplayName => string.IsNullOrEmpty(Attributes?.DisplayName) ? UserId : Attributes.DisplayName;
    }
}
