namespace Welletec.Cloud.UI.Localization
{
    /// <summary>
    /// Text and colours of the suggested-plan badge.
    /// </summary>
    public class PlanValueSuggestedTextStyle
    {
        public string Text { get; set; }

        public string BackgroundColor { get; set; }

        public string TextColor { get; set; }
    }
}
