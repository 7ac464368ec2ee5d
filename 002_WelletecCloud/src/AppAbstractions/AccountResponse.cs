using Newtonsoft.Json;
using Welletec.Cloud.SharedModel;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>The account as the plans service answers it: status, contact e-mail, plans and usage.</summary>
    public class AccountResponse
    {
        [JsonProperty("status")]
        public ResponseStatus Status { get; set; } = new ResponseStatus();

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; }

        [JsonProperty("isMember")]
        public bool IsMember { get; set; }

        [JsonProperty("isProvisioningRequired")]
        public bool IsProvisioningRequired { get; set; }

        [JsonProperty("isManageMembersEnabled")]
        public bool IsManageMembersEnabled { get; set; }

        [JsonProperty("dvUsage")]
        public long DvUsage { get; set; }

        [JsonProperty("plans")]
        public PlanList Plans { get; set; } = new PlanList();

        public class ResponseStatus
        {
            [JsonProperty("isSuccessful")]
            public bool IsSuccessful { get; set; }

            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }

        public class PlanList
        {
            [JsonProperty("availablePlans")]
            public List<Feature> AvailablePlans { get; set; } = new List<Feature>();

            [JsonProperty("currentPlan")]
            public Feature CurrentPlan { get; set; }

            [JsonProperty("footer")]
            public PlanFooter Footer { get; set; } = new PlanFooter();
        }

        public class PlanFooter
        {
            [JsonProperty("title")]
            public string Title { get; set; }
        }
    }
}
