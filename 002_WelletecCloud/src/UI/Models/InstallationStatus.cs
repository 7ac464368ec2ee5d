namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Progress of an installation, as the progress window shows it.
    /// </summary>
    public class InstallationStatus
    {
    }
}
