namespace Welletec.Cloud.UI.Localization
{
    /// <summary>
    /// Information texts and feature switches of a storage plan.
    /// </summary>
    public class StoragePlanDetails
    {
        public string PlanInfoText { get; set; }

        public string PlanInfoTextSuffix { get; set; }

        public string PlanInfoDescription { get; set; }

        public bool IsPasswordManagerEnabled { get; set; }

        public bool IsTagSearchEnabled { get; set; }
    }
}
