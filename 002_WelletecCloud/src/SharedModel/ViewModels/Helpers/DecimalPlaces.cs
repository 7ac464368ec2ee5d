namespace Welletec.Cloud.SharedModel.ViewModels.Helpers
{
    /// <summary>
    /// Number of decimals a byte size is shown with.
    /// </summary>
    public enum DecimalPlaces
    {
        None = 0,
        OneDecimal = 1,
        TwoDecimal = 2,
        ThreeDecimal = 3
    }
}
