namespace Welletec.Cloud.UI.Localization
{
    /// <summary>
    /// An add-on offered with a storage plan.
    /// </summary>
    public class StoragePlanAddOn
    {
        public string Feature { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }
    }
}
