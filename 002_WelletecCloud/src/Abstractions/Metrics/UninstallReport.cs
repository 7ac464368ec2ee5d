namespace Welletec.Cloud.Abstractions.Metrics
{
    /// <summary>
    /// Outcome of an uninstall ("Success" or anything else), written by the uninstaller and replayed as an Uninstall event.
    /// </summary>
    public class UninstallReport
    {
        public string Result { get; set; }
    }
}
