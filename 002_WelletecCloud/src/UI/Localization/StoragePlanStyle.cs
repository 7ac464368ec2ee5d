namespace Welletec.Cloud.UI.Localization
{
    /// <summary>
    /// Display styles of a storage plan in the plan selection.
    /// </summary>
    public class StoragePlanStyle
    {
        public PlanValueSuggestedTextStyle PlanValueSuggestedStyle { get; set; }

        public OldPriceStyle OldPriceStyle { get; set; }

        public CurrentPriceStyle CurrentPriceStyle { get; set; }
    }
}
