namespace Welletec.Cloud.UI.Localization
{
    /// <summary>
    /// Colour and text decoration of the current price of a plan.
    /// </summary>
    public class CurrentPriceStyle
    {
        public string Color { get; set; }

        public string TextDecoration { get; set; }
    }
}
