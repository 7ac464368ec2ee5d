namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// The licence agreement the user accepts.
    /// </summary>
    public class LicenseAgreement
    {
        public string Text { get; set; }
    }
}
