namespace Welletec.Cloud.UI.Localization
{
    /// <summary>
    /// Colour and text decoration of the old (struck-through) price of a plan.
    /// </summary>
    public class OldPriceStyle
    {
        public string Color { get; set; }

        public string TextDecoration { get; set; }
    }
}
