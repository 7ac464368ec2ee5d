using System.Collections.Generic;
using Newtonsoft.Json;

namespace Welletec.Cloud.SharedModel
{
    /// <summary>
    /// A storage plan as the plans service describes it; StoragePlan turns it into what the
    /// screens show. Texts and switches come as name/value attributes.
    /// </summary>
    public class Feature
    {
        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; }

        /// <summary>
        /// Storage in megabytes.
        /// </summary>
        [JsonProperty("quota")]
        public string Quota { get; set; }

        [JsonProperty("charge")]
        public string Charge { get; set; }

        [JsonProperty("rank")]
        public int Rank { get; set; }

        [JsonProperty("featureAttribute")]
        public List<NameValue> FeatureAttribute { get; set; } = new List<NameValue>();

        [JsonProperty("planTypeAttributes")]
        public PlanType PlanTypeAttributes { get; set; }

        [JsonProperty("addOns")]
        public List<AddOn> AddOns { get; set; }

        [JsonProperty("style")]
        public PlanStyle Style { get; set; }

        public class NameValue
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }

        public class PlanType
        {
            [JsonProperty("isLegacy")]
            public bool IsLegacy { get; set; }

            [JsonProperty("isVDrive")]
            public bool IsVDrive { get; set; }

            [JsonProperty("isUnlimited")]
            public bool IsUnlmited { get; set; }

            [JsonProperty("isDefault")]
            public bool IsDefault { get; set; }

            [JsonProperty("isPersonal")]
            public bool IsPersonal { get; set; }

            [JsonProperty("isOtt")]
            public bool IsOtt { get; set; }

            [JsonProperty("isIndividualDV")]
            public bool IsIndividualDV { get; set; }

            [JsonProperty("isPaid")]
            public bool IsPaid { get; set; }
        }

        public class AddOn
        {
            [JsonProperty("feature")]
            public string Feature { get; set; }

            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }
        }

        public class PlanStyle
        {
            [JsonProperty("suggestPlanStyle")]
            public TextStyle SuggestPlanStyle { get; set; }

            [JsonProperty("oldPlanStyle")]
            public TextStyle OldPlanStyle { get; set; }

            [JsonProperty("currentPlanStyle")]
            public TextStyle CurrentPlanStyle { get; set; }
        }

        public class TextStyle
        {
            [JsonProperty("text")]
            public string Text { get; set; }

            [JsonProperty("backgroundColor")]
            public string BackgroundColor { get; set; }

            [JsonProperty("textColor")]
            public string TextColor { get; set; }

            [JsonProperty("color")]
            public string Color { get; set; }

            [JsonProperty("textDecoration")]
            public string TextDecoration { get; set; }
        }
    }
}
