using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Body of a plan change request.</summary>
    public class ModifyAccountRequest
    {
        public ModifyAccountRequest(string planCode, bool isManageAction = false)
        {
            PlanCode = planCode;
            IsManageAction = isManageAction;
        }

        [JsonProperty("planCode")]
        public string PlanCode { get; set; }

        [JsonProperty("isManageAction")]
        public bool IsManageAction { get; set; }
    }
}
